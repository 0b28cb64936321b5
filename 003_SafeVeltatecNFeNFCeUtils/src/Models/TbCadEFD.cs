namespace SafeVeltatecNFeNFCeUtils.Models
{
    // Campos do serviço e colunas de TbCad_EFD_NCM, TbCad_EFD_CEST e ProdutosGuiaFarm (o BulkInsert mapeia pelo nome)
    public class TbCadEFDNCM
    {
        public string NCM { get; set; }

        public string Descricao { get; set; }
    }

    public class TbCadEFDCEST
    {
        public string CEST { get; set; }

        public string NCM { get; set; }

        public string Descricao { get; set; }
    }

    public class TbCadProdutosGuiaFarm
    {
        public string EAN { get; set; }

        public string Descricao { get; set; }

        public string Laboratorio { get; set; }

        public string CodAnvisa { get; set; }

        public decimal PMC { get; set; }
    }
}
