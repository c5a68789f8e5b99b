/*
 * Selects every Translate whose rules all match a record and hands them to the rule-aware
 * DefaultTranslation. When none match, the record gets only the generic old-versus-new parameter
 * diff.
 */
using LogReader.Models.RecordStorage;
using Newtonsoft.Json;
using System.Linq;

namespace LogReader.Models.Translate
{
    public class TranslateList
    {
        [JsonProperty("TranslateList")]
        public Translate[] Translates { get; set; }

        public TranslateInfo GetTranslation(RecordStorage.RecordStorage storage)
        {
            var translates = Translates.Where(t => t.Check(storage)).ToList();
            if(translates.Count() > 0)
                return TranslateMetods.DefaultTranslation(storage,translates);
            else
                return TranslateMetods.DefaultTranslation(storage);
        }

    }
}
