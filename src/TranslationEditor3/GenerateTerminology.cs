using System;
using System.Collections.Generic;
using System.Linq;

using Telvinia.TE.Components;

namespace TranslationEditor3
{
    /// <summary>
    /// Statistical word alignment for "generate terminology": collects the source and target words of all
    /// text pairs (fuelleWoerterlisten), then counts how often each target word occurs together with each
    /// source word (fuelleZuordnung). Pairs of single words are certain (SichereZuordnungen); their source
    /// words are marked -1 in the allocation and not counted again.
    /// </summary>
    public class GenerateTerminology
    {
        private Dictionary<string, int> srcIndex = new Dictionary<string, int>();
        private Dictionary<string, int> tgtIndex = new Dictionary<string, int>();

        public GenerateTerminology()
        {
            Quellwoerter = new List<string>();
            Zielwoerter = new List<string>();
            SichereZuordnungen = new Dictionary<string, string>();
        }

        /// <summary>source words, in order of first occurrence</summary>
        public List<string> Quellwoerter { get; private set; }
        /// <summary>target words, in order of first occurrence</summary>
        public List<string> Zielwoerter { get; private set; }
        /// <summary>source word → target word of texts consisting of one word each</summary>
        public Dictionary<string, string> SichereZuordnungen { get; private set; }
        /// <summary>[target word, source word]: weighted co-occurrence, -1 for certain source words</summary>
        public double[,] Zuordnung { get; private set; }

        private static List<string> Words(string text)
        {
            return StringOps.SplitWords(text ?? "", true).Distinct().ToList();
        }

        public void fuelleWoerterlisten(string src, string tgt)
        {
            List<string> srcWords = Words(src);
            List<string> tgtWords = Words(tgt);
            if (srcWords.Count == 0 || tgtWords.Count == 0)
                return;
            foreach (string w in srcWords)
            {
                if (!srcIndex.ContainsKey(w))
                {
                    srcIndex.Add(w, Quellwoerter.Count);
                    Quellwoerter.Add(w);
                }
            }
            foreach (string w in tgtWords)
            {
                if (!tgtIndex.ContainsKey(w))
                {
                    tgtIndex.Add(w, Zielwoerter.Count);
                    Zielwoerter.Add(w);
                }
            }
            if (srcWords.Count == 1 && tgtWords.Count == 1 && !SichereZuordnungen.ContainsKey(srcWords[0]))
                SichereZuordnungen.Add(srcWords[0], tgtWords[0]);
        }

        public void fillAllocation()
        {
            Zuordnung = new double[Zielwoerter.Count, Quellwoerter.Count];
            foreach (string w in SichereZuordnungen.Keys)
            {
                int i = srcIndex[w];
                for (int j = 0; j < Zielwoerter.Count; j++)
                    Zuordnung[j, i] = -1;
            }
        }

        public void fuelleZuordnung(string src, string tgt)
        {
            List<string> srcWords = Words(src);
            List<string> tgtWords = Words(tgt);
            if (srcWords.Count == 0 || tgtWords.Count == 0)
                return;
            foreach (string s in srcWords)
            {
                int i;
                if (!srcIndex.TryGetValue(s, out i))
                    continue;
                foreach (string t in tgtWords)
                {
                    int j;
                    if (!tgtIndex.TryGetValue(t, out j) || Zuordnung[j, i] < 0)
                        continue;
                    Zuordnung[j, i] += 1.0 / tgtWords.Count;
                }
            }
        }
    }
}
