/*
 * Provides the fixed list of freight modes, with string codes 0 to 4 and 9, and can narrow it to a
 * single code.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MelvaNo.Models
{
    public class ModFrete
    {
        public string Id { get; set; }
        public string Descricao { get; set; }
    }
    public class ModFreteView
    {
        /// <summary>
        /// Builds a new list on every call. With no id it returns all six entries. With an id it
        /// returns a one-item list on an exact, case-sensitive match, and null rather than an empty
        /// list when nothing matches.
        /// </summary>
        public static List<ModFrete> fGetModFrete(string id = null)
        {
            var fModFrete = new List<ModFrete>();

            fModFrete.Add(new ModFrete() { Id = "0", Descricao = "Contratação do Frete por conta do Remetente (CIF)" });
            fModFrete.Add(new ModFrete() { Id = "1", Descricao = "Contratação do Frete por conta do Destinatário (FOB)" });
            fModFrete.Add(new ModFrete() { Id = "2", Descricao = "Contratação do Frete por conta de Terceiros" });
            fModFrete.Add(new ModFrete() { Id = "3", Descricao = "Transporte Próprio por conta do Remetente" });
            fModFrete.Add(new ModFrete() { Id = "4", Descricao = "Transporte Próprio por conta do Destinatário" });
            fModFrete.Add(new ModFrete() { Id = "9", Descricao = "Sem Ocorrência de Transporte" });

            if (id != null)
            {
                fModFrete = fModFrete.Where(r => r.Id == id).ToList();
                if (fModFrete.Count == 0)
                    fModFrete = null;
            }

            return fModFrete;
        }
    }
}
