/*
 * Filters the menu-listed object specs by a space-separated query, where each term is either a
 * stat comparison such as "size>=3" or text matched against each spec's search tags. Init runs
 * once on the first Search to collect the specs and read the localized stat keywords, which key
 * specialLookup's operator predicates. Each term yields a substring-match set and, when non-empty,
 * an exact-match set. Term results are cached by lowercased term, except count comparisons. The
 * sets are combined by intersection into the shared final set, which Search clears and returns on
 * every call.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class SpecSearch
{
    /// <summary>
    /// Suffix for exact-match cache keys; because it is upper case, it cannot collide with a
    /// lowercased term key.
    /// </summary>
    private static string ExactKeyword = "EXACT";
    Dictionary<string, HashSet<ObjectSpec>> cache = new Dictionary<string, HashSet<ObjectSpec>>();
    /// <summary>
    /// Cached terms that parsed as comparisons, so a cache hit still knows to keep an empty result.
    /// </summary>
    HashSet<string> filterTerms = new HashSet<string>();
    /// <summary>
    /// Reused across calls: each Search clears and refills this same instance and returns it.
    /// </summary>
    HashSet<ObjectSpec> final = new HashSet<ObjectSpec>();
    internal HashSet<ObjectSpec> Search(string search)
    {
        // final is cleared first, so even an empty query returns an empty set; Init must run
        // before AdaptSearch, which reads the size and waterQuality keywords that Init sets.
        final.Clear();
        Init();
        // Localized size and water quality keywords are swapped for digit placeholders before
        // splitting on spaces, so a keyword that contains spaces stays one term; AdaptTerms swaps
        // them back.
        AdaptSearch(ref search);
        
        var splitSearches = search.Split(' ');
        // An empty query returns the just-cleared set without evaluating any terms.
        if (search == string.Empty)
        {
            return final;
        }

        AdaptTerms(splitSearches);

        // Holds one set per kept term, plus that term's exact set when it is non-empty; their
        // intersection is the answer.
        List<HashSet<ObjectSpec>> results = new List<HashSet<ObjectSpec>>();
        
        // These hold values only for the term currently being parsed; on a cache hit they are not
        // read.
        Func<ObjectSpec, int, bool> specFunc = null;
        Dictionary<string, Func<ObjectSpec, int, bool>> d = null;
        int value = 0;
        foreach (var initialSearchTerm in splitSearches)
        {
            // Runs of spaces give empty parts, which are skipped.
            if (initialSearchTerm == string.Empty)
            {
                continue;
            }
            // Lowercasing makes the cache key and tag comparisons case-insensitive on the query
            // side; tags are compared as stored.
            var searchTerm = initialSearchTerm.ToLowerInvariant();
            HashSet<ObjectSpec> hits;
            // For a cached term this flag comes from filterTerms; for a fresh term it is
            // recomputed after parsing.
            bool isFilter = filterTerms.Contains(searchTerm);
            if (!cache.TryGetValue(searchTerm, out hits))
            {
                hits = new HashSet<ObjectSpec>();

                // Operators are tested in this order so "<=" and ">=" are found before "<", ">"
                // and "=". The keyword must be a key of specialLookup and the operand an int;
                // otherwise specFunc stays null and the whole term, operator included, is matched
                // as tag text, e.g. "size:big".
                string[] r = null;
                //search
                if (searchTerm.Contains(":"))
                {
                    r = searchTerm.Split(':');
                    if (specialLookup.TryGetValue(r[0], out d) && int.TryParse(r[1], out value))
                    {
                        specFunc = d[":"];

                    }
                    else
                    {
                        specFunc = null;
                    }
                }
                else if (searchTerm.Contains("："))
                {
                    // The full-width colon is treated like ":" and maps to the same equality
                    // predicate.
                    r = searchTerm.Split('：');
                    if (specialLookup.TryGetValue(r[0], out d) && int.TryParse(r[1], out value))
                    {
                        specFunc = d["："];

                    }
                    else
                    {
                        specFunc = null;
                    }
                }
                else if (searchTerm.Contains("<="))
                {
                    // Splitting on both characters leaves an empty middle part, so "size<=3" gives
                    // ["size", "", "3"] and the number is r[2].
                    r = searchTerm.Split('<', '=');
                    if (specialLookup.TryGetValue(r[0], out d) && int.TryParse(r[2], out value))
                    {
                        specFunc = d["<="];

                    }
                    else
                    {
                        specFunc = null;
                    }
                }
                else if (searchTerm.Contains(">="))
                {
                    r = searchTerm.Split('>', '=');
                    if (specialLookup.TryGetValue(r[0], out d) && int.TryParse(r[2], out value))
                    {
                        specFunc = d[">="];

                    }
                    else
                    {
                        specFunc = null;
                    }
                }
                else if (searchTerm.Contains("<"))
                {
                    r = searchTerm.Split('<');
                    if (specialLookup.TryGetValue(r[0], out d) && int.TryParse(r[1], out value))
                    {
                        specFunc = d["<"];

                    }
                    else
                    {
                        specFunc = null;
                    }
                }
                else if (searchTerm.Contains(">"))
                {
                    r = searchTerm.Split('>');
                    if (specialLookup.TryGetValue(r[0], out d) && int.TryParse(r[1], out value))
                    {
                        specFunc = d[">"];

                    }
                    else
                    {
                        specFunc = null;
                    }
                }
                else if (searchTerm.Contains("="))
                {
                    r = searchTerm.Split('=');
                    if (specialLookup.TryGetValue(r[0], out d) && int.TryParse(r[1], out value))
                    {
                        specFunc = d["="];

                    }
                    else
                    {
                        specFunc = null;
                    }
                }
                else
                {
                    specFunc = null;
                }

                // A comparison tests each spec with its predicate; otherwise a spec is a hit when
                // any tag contains the term, e.g. "shar" matches a tag "shark".
                foreach (var menuSpec in menuSpecs)
                {
                    if (specFunc != null)
                    {
                        if (specFunc(menuSpec, value))
                        {
                            hits.Add(menuSpec);
                        }
                    }
                    else
                    {
                        //searchTerm contains the search
                        foreach (string tag in menuSpec.GetSearchTags())
                        {
                            if (tag.Contains(searchTerm))
                            {
                                hits.Add(menuSpec);
                            }
                        }
                    }
                }

                // A fresh term counts as a filter exactly when it parsed as a comparison; count
                // terms get the flag here every time, since they are never added to filterTerms.
                isFilter = specFunc != null;
                // r is null for plain text terms, so they are always cached; comparisons on the
                // count keyword are left out, since their predicates read ModelThread.model's
                // world counts at the time of the search.
                if(r == null || r.Length < 1 || !cannotCacheTerms.Contains(r[0]))
                {
                    cache[searchTerm] = hits;
                    if (isFilter)
                    {
                        filterTerms.Add(searchTerm);
                    }
                }
            }
            // A comparison's set is kept even when empty, so "size>99" with no matches empties the
            // result; a text term with no hits is dropped instead of clearing everything.
            if (hits.Count > 0 || isFilter)
            {
                results.Add(hits);
            }

            HashSet<ObjectSpec> hits2;
            // Exact matches need a tag equal to the whole term, so for a text term they are a
            // subset of its substring hits; adding them narrows "cat" to specs tagged exactly
            // "cat" rather than also "catfish".
            if (!cache.TryGetValue(searchTerm + ExactKeyword, out hits2))
            {
                hits2 = new HashSet<ObjectSpec>();
                foreach(var menuSpec in menuSpecs)
                {
                    foreach(string tag1 in menuSpec.GetSearchTags())
                    {
                        if(tag1 == searchTerm)
                        {
                            hits2.Add(menuSpec);
                        }
                    }
                }
                // Exact sets are cached for every term, count comparisons included.
                cache[searchTerm + ExactKeyword] = hits2;
            }

            if (hits2.Count > 0)
            {
                results.Add(hits2);
            }
        }

        // With no result sets, final stays empty.
        bool first = true;
        foreach (var result in results)
        {
            // The first set is copied in by union; every later set narrows final by
            // intersection.
            if(first)
            {
                first = false;
                final.UnionWithNoAlloc(result);
            }
            else
            {
                final.IntersectWith(result);
            }
            

        }
        
        return final;
    }

    /// <summary>
    /// Both methods use the same two placeholders in the same pairing, so they must change
    /// together.
    /// </summary>
    private void AdaptSearch(ref string search)
    {
        search = search.Replace(waterQuality, "943723");
        search = search.Replace(size, "104710");
    }

    private void AdaptTerms(string[] terms)
    {
        for(int i = 0; i < terms.Length; i++)
        {
            terms[i] = terms[i].Replace("943723", waterQuality);
            terms[i] = terms[i].Replace("104710", size);
        }
    }

    /// <summary>
    /// Specs with a non-null menu tag, collected by Init; every search runs over this list.
    /// </summary>
    List<ObjectSpec> menuSpecs;
    private bool init;
    private string size;
    private string waterQuality;
    private string count;
    private string rank;
    private string prestige;
    private string ecology;
    private string science;
    /// <summary>
    /// Runs its body once per instance; keywords are read through SS.Get at the first search and
    /// lowercased to match lowercased terms, so they follow the language active then.
    /// </summary>
    private void Init()
    {
        if (init)
        {
            return;
        }
        // Built from the store's specs at the first search only; the list is not refreshed
        // afterwards.
        menuSpecs = new List<ObjectSpec>();
        foreach(var spec in Backbone.instance.store.allObjectSpecs.Values)
        {
            if(spec.GetMenuTag() != null)
            {
                menuSpecs.Add(spec);
            }
        }

        size = SS.Get("searchSize").ToLowerInvariant();
        waterQuality = SS.Get("searchWaterQuality").ToLowerInvariant();
        count = SS.Get("searchCount").ToLowerInvariant();
        rank = SS.Get("searchRank").ToLowerInvariant();
        prestige = SS.Get("prestige").ToLowerInvariant();
        ecology = SS.Get("ecology").ToLowerInvariant();
        science = SS.Get("science").ToLowerInvariant();
    // Every keyword gets seven operators; ":", the full-width colon and "=" all select equality.
    specialLookup = new AutoDictionary<string, Dictionary<string, Func<ObjectSpec, int, bool>>>();

        specialLookup[size][":"] = SizeEqual;
        specialLookup[size]["："] = SizeEqual;
        specialLookup[size]["="] = SizeEqual;
        specialLookup[size]["<"] = SizeLessThan;
        specialLookup[size]["<="] = SizeLessThanOrEqualTo;
        specialLookup[size][">"] = SizeGreaterThan;
        specialLookup[size][">="] = SizeGreaterThanOrEqualTo;

        specialLookup[waterQuality][":"] = WQEqual;
        specialLookup[waterQuality]["："] = WQEqual;
        specialLookup[waterQuality]["="] = WQEqual;
        specialLookup[waterQuality]["<"] = WQLessThan;
        specialLookup[waterQuality]["<="] = WQLessThanOrEqualTo;
        specialLookup[waterQuality][">"] = WQGreaterThan;
        specialLookup[waterQuality][">="] = WQGreaterThanOrEqualTo;

        specialLookup[count][":"] = CEqual;
        specialLookup[count]["："] = CEqual;
        specialLookup[count]["="] = CEqual;
        specialLookup[count]["<"] = CLessThan;
        specialLookup[count]["<="] = CLessThanOrEqualTo;
        specialLookup[count][">"] = CGreaterThan;
        specialLookup[count][">="] = CGreaterThanOrEqualTo;

        specialLookup[rank][":"] = RankEqual;
        specialLookup[rank]["："] = RankEqual;
        specialLookup[rank]["="] = RankEqual;
        specialLookup[rank]["<"] = RankLessThan;
        specialLookup[rank]["<="] = RankLessThanOrEqualTo;
        specialLookup[rank][">"] = RankGreaterThan;
        specialLookup[rank][">="] = RankGreaterThanOrEqualTo;

        specialLookup[prestige][":"] = PrestigeEqual;
        specialLookup[prestige]["："] = PrestigeEqual;
        specialLookup[prestige]["="] = PrestigeEqual;
        specialLookup[prestige]["<"] = PrestigeLessThan;
        specialLookup[prestige]["<="] = PrestigeLessThanOrEqualTo;
        specialLookup[prestige][">"] = PrestigeGreaterThan;
        specialLookup[prestige][">="] = PrestigeGreaterThanOrEqualTo;

        specialLookup[ecology][":"] = EcologyEqual;
        specialLookup[ecology]["："] = EcologyEqual;
        specialLookup[ecology]["="] = EcologyEqual;
        specialLookup[ecology]["<"] = EcologyLessThan;
        specialLookup[ecology]["<="] = EcologyLessThanOrEqualTo;
        specialLookup[ecology][">"] = EcologyGreaterThan;
        specialLookup[ecology][">="] = EcologyGreaterThanOrEqualTo;

        specialLookup[science][":"] = ScienceEqual;
        specialLookup[science]["："] = ScienceEqual;
        specialLookup[science]["="] = ScienceEqual;
        specialLookup[science]["<"] = ScienceLessThan;
        specialLookup[science]["<="] = ScienceLessThanOrEqualTo;
        specialLookup[science][">"] = ScienceGreaterThan;
        specialLookup[science][">="] = ScienceGreaterThanOrEqualTo;
        // Only the count keyword is excluded from caching.
        cannotCacheTerms = new HashSet<string>();
        cannotCacheTerms.Add(count);
        init = true;

    }

    /// <summary>
    /// Specs with no animal never match a size comparison.
    /// </summary>
    private bool SizeEqual(ObjectSpec spec, int value)
    {
        return spec.animal != null && spec.animal.GetMaxSize() == value;
    }

    private bool SizeGreaterThanOrEqualTo(ObjectSpec spec, int value)
    {
        return spec.animal != null && spec.animal.GetMaxSize() >= value;
    }

    private bool SizeLessThanOrEqualTo(ObjectSpec spec, int value)
    {
        // Specs whose max size is 0 are left out of "<" and "<=", so "size<5" matches a max size
        // below 5 other than 0; equality and greater-than keep them.
        return spec.animal != null && spec.animal.GetMaxSize() <= value && spec.animal.GetMaxSize() != 0;
    }

    private bool SizeGreaterThan(ObjectSpec spec, int value)
    {
        return spec.animal != null && spec.animal.GetMaxSize() > value;
    }

    private bool SizeLessThan(ObjectSpec spec, int value)
    {
        return spec.animal != null && spec.animal.GetMaxSize() < value && spec.animal.GetMaxSize() != 0;
    }

    private bool WQEqual(ObjectSpec spec, int value)
    {
        // Stats come from spec.Get with Events.GetAnimalStats; a null stats object or a null field
        // makes the spec fail every comparison on that stat. Unlike size and rank, water quality
        // less-than comparisons keep a value of 0.
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.waterQuality != null && stats.waterQuality.value == value;
    }

    private bool WQGreaterThanOrEqualTo(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.waterQuality != null && stats.waterQuality.value >= value;
    }

    private bool WQLessThanOrEqualTo(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.waterQuality != null && stats.waterQuality.value <= value;
    }

    private bool WQGreaterThan(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.waterQuality != null && stats.waterQuality.value > value;
    }

    private bool WQLessThan(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.waterQuality != null && stats.waterQuality.value < value;
    }

    private bool CEqual(ObjectSpec spec, int value)
    {
        // Looks up the in-world count under the id of the spec this one counts as, so specs that
        // count as the same spec share one count.
        return ModelThread.model.objectsInGameWorldCounts[spec.GetCountsAsSpec().GetModifiedId()] == value;
    }

    private bool CGreaterThanOrEqualTo(ObjectSpec spec, int value)
    {
        return ModelThread.model.objectsInGameWorldCounts[spec.GetCountsAsSpec().GetModifiedId()] >= value;
    }

    private bool CLessThanOrEqualTo(ObjectSpec spec, int value)
    {
        return ModelThread.model.objectsInGameWorldCounts[spec.GetCountsAsSpec().GetModifiedId()] <= value;
    }

    private bool CGreaterThan(ObjectSpec spec, int value)
    {
        return ModelThread.model.objectsInGameWorldCounts[spec.GetCountsAsSpec().GetModifiedId()] > value;
    }

    private bool CLessThan(ObjectSpec spec, int value)
    {
        return ModelThread.model.objectsInGameWorldCounts[spec.GetCountsAsSpec().GetModifiedId()] < value;
    }

    private bool RankEqual(ObjectSpec spec, int value)
    {
        // Rank is the unlockable's available level for the current model; specs without an
        // unlockable never match.
        return spec.unlockable != null && spec.unlockable.GetAvailableLevel(ModelThread.model) == value;
    }

    private bool RankGreaterThanOrEqualTo(ObjectSpec spec, int value)
    {
        return spec.unlockable != null && spec.unlockable.GetAvailableLevel(ModelThread.model) >= value;
    }

    private bool RankLessThanOrEqualTo(ObjectSpec spec, int value)
    {
        if (spec.unlockable != null)
        {
            var rank = spec.unlockable.GetAvailableLevel(ModelThread.model);
            // A rank of 0 is left out of "<" and "<=", as with size.
            return rank <= value && rank != 0;
        }

        return false;
    }

    private bool RankGreaterThan(ObjectSpec spec, int value)
    {
        return spec.unlockable != null && spec.unlockable.GetAvailableLevel(ModelThread.model) > value;
    }

    private bool RankLessThan(ObjectSpec spec, int value)
    {
        if (spec.unlockable != null)
        {
            var rank = spec.unlockable.GetAvailableLevel(ModelThread.model);
            return rank < value && rank != 0;
        }
        return false;
    }

    private bool PrestigeEqual(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.prestige != null && stats.prestige.value == value;
    }

    private bool PrestigeGreaterThanOrEqualTo(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.prestige != null && stats.prestige.value >= value;
    }

    private bool PrestigeLessThanOrEqualTo(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats != null && stats.prestige != null)
        {
            var p = stats.prestige.value;
            // Prestige, ecology and science "<" and "<=" likewise skip a value of 0, so
            // "prestige<3" matches values below 3 other than 0, while "prestige=0" still finds it.
            return p <= value && p != 0;
        }
        return false;
    }

    private bool PrestigeGreaterThan(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.prestige != null && stats.prestige.value > value;
    }

    private bool PrestigeLessThan(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats != null && stats.prestige != null)
        {
            var p = stats.prestige.value;
            return p < value && p != 0;
        }
        return false;
    }

    private bool EcologyEqual(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.ecology != null && stats.ecology.value == value;
    }

    private bool EcologyGreaterThanOrEqualTo(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.ecology != null && stats.ecology.value >= value;
    }

    private bool EcologyLessThanOrEqualTo(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats != null && stats.ecology != null)
        {
            var e = stats.ecology.value;
            return e <= value && e != 0;
        }
        return false;
    }

    private bool EcologyGreaterThan(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.ecology != null && stats.ecology.value > value;
    }

    private bool EcologyLessThan(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats != null && stats.ecology != null)
        {
            var e = stats.ecology.value;
            return e < value && e != 0;
        }
        return false;
    }

    private bool ScienceEqual(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.science != null && stats.science.value == value;
    }

    private bool ScienceGreaterThanOrEqualTo(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.science != null && stats.science.value >= value;
    }

    private bool ScienceLessThanOrEqualTo(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats != null && stats.science != null)
        {
            var s = stats.science.value;
            return s <= value && s != 0;
        }
        return false;
    }

    private bool ScienceGreaterThan(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.science != null && stats.science.value > value;
    }

    private bool ScienceLessThan(ObjectSpec spec, int value)
    {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats != null && stats.science != null)
        {
            var s = stats.science.value;
            return s < value && s != 0;
        }
        return false;
    }

    /// <summary>
    /// Keywords whose comparison results are recomputed on every search.
    /// </summary>
    private HashSet<string> cannotCacheTerms;
    /// <summary>
    /// Maps keyword, then operator string, to a predicate taking a spec and the parsed int; Search
    /// only reads it after checking the keyword with TryGetValue.
    /// </summary>
    private AutoDictionary<string, Dictionary<string, Func<ObjectSpec, int, bool>>> specialLookup;
}
