/*
 * Walks RecordStorage trees with slash-separated paths and turns what it finds into translation
 * objects. A path's first segment may name the current node, through PathID, or a child in
 * Markups; the last segment names a parameter. DefaultTranslation locates the old and new subtrees
 * from AppSettingsManager paths and flattens each with GetAllParameters. It then writes one line
 * per parameter whose number changed, preferring rule texts where a rule covers that parameter.
 * CompareTranslation and GetSignalAndFormatTranslates reuse the same lookups for side-by-side
 * views and for finding the signal id and format name.
 */
using LogReader.Models.Descroptions;
using LogReader.Models.RecordStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LogReader.Models.Translate
{
    public static class TranslateMetods
    {
        /// <summary>
        /// Yields start up to end - 1. The end is a ulong, so a range may include uint.MaxValue;
        /// e.g. (3, 6) gives 3, 4, 5, and start &gt;= end gives nothing.
        /// </summary>
        public static IEnumerable<uint> UintRange(uint start, ulong end)
        {
            for (ulong index = start; index < end; index++)
            {
                yield return (uint)index;
            }
        }
        /// <summary>
        /// Take a root whose PathID is record: [record, event, speed] drops record, descends into
        /// Markups[event], and reads Parameters[speed]. Each step copies the list before removing
        /// the head, so the caller's path is left intact. Any missing segment returns null, while a
        /// null storage or an empty path throws.
        /// </summary>
        public static uint? GetValueFromStorage(RecordStorage.RecordStorage storage, List<string> path)
        {
            if (storage == null)
                throw new ArgumentNullException();
            if (path == null || path.Count() == 0)
                throw new ArgumentNullException();
            if (path.Count() == 1)
            {
                if (storage.Parameters.TryGetValue(path[0], out RecordParameter value))
                    return value.GetUIntValue;
                else
                    return null;
            }
            else
            {
                // A segment equal to this node's PathID is consumed without descending, so a path
                // may start at the node itself.
                if (storage.PathID == path[0])
                {
                    List<string> childPath = new List<string>(path);
                    childPath.RemoveAt(0);
                    return GetValueFromStorage(storage, childPath);
                }
                else if (storage.Markups.TryGetValue(path[0], out var child))
                {
                    var childPath = new List<string>(path);
                    childPath.RemoveAt(0);
                    return GetValueFromStorage(child, childPath);
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Same walk as GetValueFromStorage, returning the parameter's text instead of its number.
        /// </summary>
        public static string GetStringFromStorage(RecordStorage.RecordStorage storage, List<string> path)
        {
            if (storage == null)
                throw new ArgumentNullException();
            if (path == null || path.Count() == 0)
                throw new ArgumentNullException();
            if (path.Count() == 1)
            {
                if (storage.Parameters.TryGetValue(path[0], out RecordParameter value))
                    return value.GetStringValue;
                else
                    return null;

            }
            else
            {
                if (storage.PathID == path[0])
                {
                    List<string> childPath = new List<string>(path);
                    childPath.RemoveAt(0);
                    return GetStringFromStorage(storage, childPath);
                }
                else if (storage.Markups.TryGetValue(path[0], out var child))
                {
                    var childPath = new List<string>(path);
                    childPath.RemoveAt(0);
                    return GetStringFromStorage(child, childPath);
                }
                else
                    return null;
            }
        }

        public static LambdaTranslate GetLambdaTranslate(RecordStorage.RecordStorage storage, List<string> path)
        {
            if (storage == null)
                throw new ArgumentNullException();
            if (path == null || path.Count() == 0)
                throw new ArgumentNullException();
            if (path.Count() == 1)
            {
                if (storage.Parameters.TryGetValue(path[0], out RecordParameter parameter))
                {
                    // The found parameter becomes a LambdaTranslate with '\r' stripped from its
                    // text. Its single rule pins the parameter's path to its current number, so
                    // Check later matches records holding that same value.
                    return new LambdaTranslate()
                    {
                        Translation = parameter.GetStringValue.Replace("\r", "") ?? "",
                        Rules = new List<Rule>() 
                        { new Rule()
                            { 
                                Path = parameter.Path, 
                                Values = new List<uint>() { parameter.GetUIntValue } 
                            } 
                        }
                    };
                }
                else
                    return null;

            }
            else
            {
                if (storage.PathID == path[0])
                {
                    List<string> childPath = new List<string>(path);
                    childPath.RemoveAt(0);
                    return GetLambdaTranslate(storage, childPath);
                }
                else if (storage.Markups.TryGetValue(path[0], out var child))
                {
                    var childPath = new List<string>(path);
                    childPath.RemoveAt(0);
                    return GetLambdaTranslate(child, childPath);
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Flattens a subtree into key → (Name, parameter), keeping parameters with non-empty text
        /// and, outside dev view, only visible ones. Child markups are merged after the node's own
        /// entries using the indexer, so a deeper or later parameter with the same key replaces an
        /// earlier one.
        /// </summary>
        private static Dictionary<string, Tuple<string , RecordParameter>> GetAllParameters(RecordStorage.RecordStorage storage , bool IsDevView = false)
        {
            Dictionary<string, Tuple<string,RecordParameter>> values = new Dictionary<string, Tuple<string, RecordParameter>>();
            foreach (var record in storage.Parameters)
            {
                if (IsDevView)
                {
                    if (record.Value.GetStringValue != "")
                    {
                        values.Add(record.Key, new Tuple<string, RecordParameter>(record.Value.Name, record.Value));
                    }
                }
                else
                {
                    if (record.Value.isVisible && record.Value.GetStringValue != "")
                    {
                        values.Add(record.Key, new Tuple<string, RecordParameter>(record.Value.Name, record.Value));
                    }
                }
                
            }
            foreach (var markup in storage.Markups)
            {
                foreach (var param in GetAllParameters(markup.Value, IsDevView))
                {
                    values[param.Key] = param.Value;
                }
            }
            return values;
        }
        /// <summary>
        /// Unlike the other walks, this returns the node where the path ends rather than a
        /// parameter. On a root with PathID record, [record] returns the root and [record, old]
        /// returns Markups[old]. It does not check for a null or empty path.
        /// </summary>
        public static RecordStorage.RecordStorage GetChild(RecordStorage.RecordStorage storage, List<string> path)
        {
            if (storage.PathID == path[0])
            {
                List<string> childPath = new List<string>(path);
                childPath.RemoveAt(0);
                if (childPath.Count == 0)
                    return storage;
                else
                    return GetChild(storage, childPath);
            }
            else if (storage.Markups.TryGetValue(path[0], out var child))
            {
                var childPath = new List<string>(path);
                childPath.RemoveAt(0);
                if (childPath.Count == 0)
                    return child;
                return GetChild(child, childPath);
                
            }
            else
                return null;

        }

        /// <summary>
        /// Builds the text for a record matched by at least one Translate. Every matched translate
        /// becomes a unit, even when the old and new subtrees are missing.
        /// </summary>
        public static TranslateInfo DefaultTranslation(RecordStorage.RecordStorage storage, List<Translate> translates)
        {
            TranslateInfo info = new TranslateInfo();
            // GetChild returns null when a configured path is absent from this record, which
            // selects the simpler branch below.
            var oldReccord = GetChild(storage, AppSettingsManager.OldDefaultSignalPath.Split('/').ToList());
            var newReccord = GetChild(storage, AppSettingsManager.NewDefaultSignalPath.Split('/').ToList());
            foreach (var translate in translates)
            {
                info.Units.Add(translate);
            }                
            if (oldReccord != null && newReccord != null)
            {
               var translateDict = new Dictionary<string, string>();
               foreach (var translate in translates)
               {
                  // Rule texts are indexed by the last path segment, which is later compared with
                  // parameter keys. Distinct keeps a translate with several rules on the same
                  // point from being added twice.
                  foreach (var point in translate.Rules.Select(r => r.Path.Split('/').Last()).Distinct())
                  {
                        if (translateDict.ContainsKey(point))
                            translateDict[point] += "\n" + translate.Translation;
                        else
                            translateDict[point] = translate.Translation;
                  }
                  // Events are gathered here in the diff branch, and by AddRange in the other
                  // branch.
                  if (translate.Event != null)
                        info.Events.Add(translate.Event);
               }

               var oldParams = GetAllParameters(oldReccord);
               var newParams = GetAllParameters(newReccord);

               string newtranslation = "";

               foreach (var param in newParams)
               {
                  // A parameter covered by a rule shows the rule text instead of the generic diff
                  // line. It is removed from translateDict so that text is not appended again at
                  // the end.
                  if (translateDict.TryGetValue(param.Key, out var str))
                  {
                        newtranslation += str + " \n";
                        oldParams.Remove(param.Key);
                        translateDict.Remove(param.Key);
                        continue;
                  }
                  // The default KeyValuePair has a null Value, so a parameter absent from the old
                  // subtree is skipped.
                  var t = oldParams.FirstOrDefault(p => p.Key == param.Key).Value;
                  if (t == null)
                        continue;
                  if (t.Item2.GetUIntValue != param.Value.Item2.GetUIntValue)
                  {
                        string str2 = "";
                        // An old text of a single space yields just the new value. Otherwise the
                        // line reads Name: old ➔ new, the form ShortTranslation and
                        // TooltipTranslation parse; e.g. Speed going from 10 to 20 gives "Speed:
                        // 10 ➔ 20 " plus a newline.
                        if(t.Item2.GetStringValue == " ")
                        {
                            str2 = param.Value.Item2.Name + ": " + param.Value.Item2.GetStringValue + " \n";
                        }
                        else
                        {
                            str2 = param.Value.Item2.Name + ": " + t.Item2.GetStringValue + " ➔ " + param.Value.Item2.GetStringValue + " \n";
                        }

                        newtranslation += str2;
                        // The unit's two rules pin the old path to the old number and the new path
                        // to the new number.
                        info.Units.Add(new LambdaTranslate()
                        {
                            Translation = str2,
                            Rules = new List<Rule>() {
                                new Rule() { Path = t.Item2.Path, Values = new List<uint>() { t.Item2.GetUIntValue } },
                                new Rule() { Path = param.Value.Item2.Path, Values = new List<uint>() { param.Value.Item2.GetUIntValue } }
                            }
                        });
                  }
                  oldParams.Remove(param.Key);
               }

               // Rule texts whose point matched no parameter of the new subtree are still shown,
               // after the diff lines.
               foreach (var str in translateDict.Values)
               {
                  newtranslation += str + "\n";
               }

               info.Translation = newtranslation;

            }
            else
            {
                info.Events.AddRange(translates.Select(t => t.Event).Where(e => e != null));
                // Without both subtrees, the matched texts are simply joined, and each line after
                // the first is indented by two spaces.
                info.Translation = string.Join("\n  ", translates.Select(t => t.Translation));
            }

            return info;

        }
        /// <summary>
        /// Generic diff for records that matched no Translate. With either subtree missing, it
        /// returns an empty Translation and no units, so TranslateInfo.Event falls back to the
        /// default event.
        /// </summary>
        public static TranslateInfo DefaultTranslation(RecordStorage.RecordStorage storage)
        {
            TranslateInfo info = new TranslateInfo();

            var oldReccord = GetChild(storage, AppSettingsManager.OldDefaultSignalPath.Split('/').ToList());
            var newReccord = GetChild(storage, AppSettingsManager.NewDefaultSignalPath.Split('/').ToList());

            if (oldReccord != null && newReccord != null)
            {
                var oldParams = GetAllParameters(oldReccord);
                var newParams = GetAllParameters(newReccord);
                string newtranslation = "";

                foreach (var param in newParams)
                {
                    var t = oldParams.FirstOrDefault(p => p.Key == param.Key).Value;
                    if (t == null)
                        continue;
                    // Changes are detected on the numeric value only, so parameters that differ
                    // only in text produce no line.
                    if (t.Item2.GetUIntValue != param.Value.Item2.GetUIntValue)
                    {
                        string str = "";
                        if (t.Item2.GetStringValue == " ")
                        {
                            str = param.Value.Item2.Name + ": " + param.Value.Item2.GetStringValue + " \n";
                        }
                        else
                        {
                            str = param.Value.Item2.Name + ": " + t.Item2.GetStringValue + " ➔ " + param.Value.Item2.GetStringValue + " \n";
                        }

                        newtranslation += str;
                        info.Units.Add(new LambdaTranslate()
                        {
                            Translation = str,
                            Rules = new List<Rule>() {
                                new Rule() { Path = t.Item2.Path, Values = new List<uint>() { t.Item2.GetUIntValue } },
                                new Rule() { Path = param.Value.Item2.Path, Values = new List<uint>() { param.Value.Item2.GetUIntValue } }
                            }
                        });
                    }
                    oldParams.Remove(param.Key);
                }
                info.Translation = newtranslation;
            }

            return info;

        }

        /// <summary>
        /// Works in dev view, so invisible parameters are included. With both subtrees present,
        /// parameters under the old one go to the left side, those under the new one go to the
        /// right, and all others stay common; otherwise everything is common.
        /// </summary>
        public static CompareTranslateInfo CompareTranslation(RecordStorage.RecordStorage storage)
        {
            CompareTranslateInfo info = new CompareTranslateInfo();
            var oldReccord = GetChild(storage, AppSettingsManager.OldDefaultSignalPath.Split('/').ToList());
            var newReccord = GetChild(storage, AppSettingsManager.NewDefaultSignalPath.Split('/').ToList());
            var commonParams = GetAllParameters(storage, true);
            if (oldReccord == null || newReccord == null)
            {
                foreach (var param in commonParams)
                {
                    info.CommonValues.Add(param.Key, new Tuple<string, string>(param.Value.Item1,param.Value.Item2.GetStringValue));
                }
                return info;                
            }                   

            var oldParams = GetAllParameters(oldReccord, true);
            var newParams = GetAllParameters(newReccord, true);
            foreach (var param in oldParams)
            {
                info.UncommonValuesLeft.Add(param.Key, new Tuple<string, string>(param.Value.Item1, param.Value.Item2.GetStringValue));
                // commonParams was collected over the whole tree, so the entries of both subtrees
                // are removed from it here and in the next loop.
                commonParams.Remove(param.Key);
            }
            foreach (var param in newParams)
            {
                info.UncommonValuesRight.Add(param.Key, new Tuple<string, string>(param.Value.Item1, param.Value.Item2.GetStringValue));
                commonParams.Remove(param.Key);
            }
            foreach (var param in commonParams)
            {
                info.CommonValues.Add(param.Key, new Tuple<string, string>(param.Value.Item1, param.Value.Item2.GetStringValue));
            }
            return info;


        }
        /// <summary>
        /// Finds the signal id and format name in up to three stages, each tried only for what is
        /// still missing. First comes the fixed record/event/change_signal path, then the first
        /// parameter anywhere whose key contains the keyword, then the common values of
        /// CompareTranslation.
        /// </summary>
        public static Tuple<LambdaTranslate,LambdaTranslate> GetSignalAndFormatTranslates(RecordStorage.RecordStorage storage)
        {
            LambdaTranslate sig = null;
            LambdaTranslate frm = null;

            sig = GetLambdaTranslate(storage, "record/event/change_signal/signal_id".Split('/').ToList());
            frm = GetLambdaTranslate(storage, "record/event/change_signal/format_name".Split('/').ToList());

            if (sig == null || frm == null)
            {
                // Gathered once for both keywords; the first key in enumeration order that
                // contains the keyword is used.
                var allParams = FindParametersByKeywords(storage);
                if (sig == null)
                {
                    var param = allParams.FirstOrDefault(p => p.Key.Contains("signal_id"));
                    if (param.Value != null)
                        sig = new LambdaTranslate()
                        {
                            Translation = param.Value.GetStringValue,
                            Rules = new List<Rule>() {
                            new Rule(){ Path = param.Value.Path ,  Values = new List<uint>() {param.Value.GetUIntValue} }
                            }
                        };
                }
                if (frm == null)
                {
                    var param = allParams.FirstOrDefault(p => p.Key.Contains("format_name"));
                    if (param.Value != null)
                        frm = new LambdaTranslate()
                        {
                            Translation = param.Value.GetStringValue,
                            Rules = new List<Rule>() {
                            new Rule(){ Path = param.Value.Path ,  Values = new List<uint>() {param.Value.GetUIntValue} }
                            }
                        };
                }

                if (sig == null || frm == null)
                {
                    var allTranslate = CompareTranslation(storage);
                    if (sig == null)
                        foreach (var param in allTranslate.CommonValues)
                        {
                            if (param.Key.Contains("signal_id"))
                            {
                                // This stage gives text only, with no rules, so the resulting
                                // translate's Check matches any storage.
                                sig = new LambdaTranslate() { Translation = param.Value.Item2 };
                                break;
                            }
                        }
                    if (frm == null)
                        foreach (var param in allTranslate.CommonValues)
                        {
                            if (param.Key.Contains("format_name"))
                            {
                                frm = new LambdaTranslate() { Translation = param.Value.Item2 };
                                break;
                            }
                        }
                }
            }
            return new Tuple<LambdaTranslate, LambdaTranslate>(sig,frm);
        }

        /// <summary>
        /// Unlike GetAllParameters, this includes invisible parameters and lets the shallower or
        /// earlier-found entry win. A key already present is never overwritten by one from a child
        /// markup.
        /// </summary>
        public static Dictionary<string,RecordParameter> FindParametersByKeywords(RecordStorage.RecordStorage storage)
        {
            Dictionary<string, RecordParameter> values = new Dictionary<string, RecordParameter>();
            foreach (var record in storage.Parameters)
            {
                if (record.Value.GetStringValue != "")
                {
                    values[record.Key] = record.Value;
                }
            }
            foreach (var markup in storage.Markups)
            {
                var param = FindParametersByKeywords(markup.Value);
                foreach (var p in param)
                {
                    if (!values.ContainsKey(p.Key))
                    {
                        values[p.Key] = p.Value;
                    }
                }
            }
            return values;
        }
    }
}
