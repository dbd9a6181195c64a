// Stand-in for I2 Localization (I2.Loc): the terms are read from Resources/I2Languages.json.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        /// <summary>
        /// One table, with no choice of language as in I2.
        /// </summary>
        static Dictionary<string, string> terms;

        public static string GetTranslation(string term)
        {
            terms ??= JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("I2Languages").text);
            return terms.TryGetValue(term, out var text) ? text : null;
        }

        public static string GetTermTranslation(string term) => GetTranslation(term);
    }
}
