/*
 * Declares connection fields, lookup values and five search operations with no parameters. Four of
 * them are void, and only SearchRemoveDevolvidos returns a Boolean.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeIMendes
    {
        string HostRest { get; set; }
        string bdServer { get; set; }
        string bdName { get; set; }
        string bdPassword { get; set; }
        /// <summary>
        /// Contribuinte and TipoCodigo are the only int properties. Every other property is a
        /// string.
        /// </summary>
        int Contribuinte { get; set; }
        int TipoCodigo { get; set; }
        string ProdutoCodigo { get; set; }
        string ufDest { get; set; }
        string Produtos { get; set; }
        
        void SearchRegra();         
        void SearchHistoricoAcesso();
        void SearchAlterados();
        void SearchDescrProdutos();
        Boolean SearchRemoveDevolvidos();
    }
}
