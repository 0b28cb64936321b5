/*
 * Data classes for the contract and two database rows: ContratoCliente wraps a Contrato with one
 * Empresa holding a Cnpj and a Modulos list of strings; TbCadCliente keeps ContratoKey, and
 * TbOprFinanceiro pairs two text fields with a DateTime and a decimal Valor.
 */
using System;
using System.Collections.Generic;

namespace SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis
{
    // JSON do XML do contrato decifrado, cuja raiz é <Contrato>
    public class ContratoCliente
    {
        public Contrato Contrato { get; set; }
    }

    public class Contrato
    {
        public ContratoEmpresa Empresa { get; set; }

        public ContratoModulos Modulos { get; set; }
    }

    public class ContratoEmpresa
    {
        public string Cnpj { get; set; }
    }

    public class ContratoModulos
    {
        public List<string> Modulo { get; set; }
    }

    public class TbCadCliente
    {
        public string ContratoKey { get; set; }
    }

    public class TbOprFinanceiro
    {
        public string NossoNumero { get; set; }

        public string LinhaDigitavel { get; set; }

        public DateTime DataVencimento { get; set; }

        public decimal Valor { get; set; }
    }
}
