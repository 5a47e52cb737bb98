/*
 * Maps named toolsets to the option sets they cover and converts in both directions. Toolsets
 * breaks a set of held options into the largest toolsets it fully covers, plus one Toolset of its
 * own for each leftover option. GetOptions merges the options of given toolsets back into one
 * collection. The mapping lives in a ToolsetDictionary that ToolsetOptionsAV fills once from its
 * constructor. Options are matched between the two sides by Option alone, ignoring demo state,
 * through a private comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Option = Obnofen.Pospac.Engine.Invoke.SecurityKey.Option;
using OptionState = Obnofen.Pospac.Engine.Invoke.SecurityKey.OptionState;

namespace Obnofen.Pospac.Key.Toolsets
{
    public class ToolsetOptionsMap : IToolsetOptionsMap
    {
        #region Private Instance Variables

        private ToolsetDictionary m_Map;

        #endregion

        #region  Public Properties	

        public ICollection<Toolset> ToolsetList
        {
            // Enumerates in the underlying dictionary's order, which Toolsets also uses to order
            // its result.
            get { return Map.Keys; }
        }

        #endregion

        #region  Constructors	

        internal ToolsetOptionsMap()
        {
            m_Map = new ToolsetDictionary();
        }

        #endregion

        #region  Public Methods	

        public bool TryGetValue(Toolset toolset, out OptionStateCollection optionsCollection)
        {
            return Map.TryGetValue(toolset, out optionsCollection);
        }

        protected ToolsetDictionary Map
        {
            get { return m_Map; }
        }

        public ToolsetCollection Toolsets(OptionStateCollection optionsCollection)
        {
            // The largest option sets are tried first; OrderByDescending is stable, so toolsets of
            // equal size keep the map's order among themselves.
            var ordered = m_Map.OrderByDescending(x => x.Value.Count());
            ToolsetCollection result = new ToolsetCollection();
            IEnumerable<OptionState> remainingOptions = optionsCollection;

            foreach (var map in ordered)
            {
                // A toolset qualifies only when every one of its options is among the held
                // options, compared by Option alone.
                if (map.Value.Except(optionsCollection, new OptionsOnlyComparer()).Count() == 0)
                {
                    // Built from the held options rather than the map's, so the demo flags come
                    // from the caller's input.
                    var toolsetOptions = new OptionStateCollection(optionsCollection.Intersect(map.Value, new OptionsOnlyComparer()).ToList());

                    int currentOptionsCount = remainingOptions.Count();

                    // Except is deferred and yields distinct options, so each Count re-evaluates
                    // the whole chain from the caller's collection.
                    remainingOptions = remainingOptions.Except(map.Value, new OptionsOnlyComparer());
                    // A qualifying toolset is kept only if it claims at least one option not
                    // already claimed. Example: with map entries A {x, y} and B {y} and held
                    // options {x, y, z}, A is tried first and takes x and y. B then removes
                    // nothing and is skipped, and z is left for the loop below.
                    if (remainingOptions.Count() < currentOptionsCount)
                    {
                        result.Add(new Toolset(map.Key, toolsetOptions.DemoStatus()));
                    }
                }
            }

            // restore the map's order, then add each option still remaining as a Toolset of its own
            List<Toolset> toolsetKeys = m_Map.Keys.ToList();
            // Positions come from List.IndexOf, so the reorder relies on Toolset equality matching
            // the map's keys.
            result = new ToolsetCollection(result.OrderBy(tool => toolsetKeys.IndexOf(tool)));

            foreach (OptionState remainingOption in remainingOptions)
            {
                // We have a module, but no Toolset name. This will allow us to look up the resources in the correct
                // assembly by Module Name.
                result.Add(new Toolset(null, remainingOption.Option.ToString(), null, remainingOption.DemoStatus));
            }

            return result;
        }

        public OptionStateCollection GetOptions(ToolsetCollection toolsets)
        {
            // Typed as IEnumerable so the Union calls below chain lazily; the chain is
            // materialized once, at the return.
            IEnumerable<OptionState> result = new OptionStateCollection();

            if (toolsets != null)
            {
                foreach (Toolset toolset in toolsets)
                {
                    OptionStateCollection collection;
                    // Toolsets with no entry in the map add nothing.
                    if (TryGetValue(toolset, out collection))
                    {
                        // Each option takes the demo state of the toolset being expanded, not the
                        // flag stored in the map.
                        collection = new OptionStateCollection(collection.Select(x => new OptionState(x.Option, toolset.DemoStatus)));
                        // Union drops repeats using OptionState's default equality, not
                        // OptionsOnlyComparer.
                        result = result.Union(collection);
                    }
                }
            }
            // A null or empty toolset collection gives an empty result.
            return new OptionStateCollection(result);
        }

        #endregion

        /// <summary>
        /// Treats two OptionState values as equal when their Option matches, ignoring demo state.
        /// The hash uses the Option alone to stay consistent with that.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812" , Justification="Only used in Linq predicate")]
        private sealed class OptionsOnlyComparer : IEqualityComparer<OptionState>
        {
            #region IEqualityComparer Members

            public bool Equals(OptionState x, OptionState y)
            {
                return x.Option == y.Option;
            }

            public int GetHashCode(OptionState obj)
            {
                return obj.Option.GetHashCode();
            }

            #endregion
        }
    }

    public class ToolsetOptionsAV : ToolsetOptionsMap
    {
        /// <summary>
        /// Part numbers are the base number itself, or the base with a suffix such as "-5". Display
        /// names come from the string table, so a missing resource yields AssemblyContext's
        /// placeholder text rather than failing.
        /// </summary>
        private void Init(string partNumber)
        {
            Toolset RapidOrtho = new Toolset(partNumber, AssemblyContext.GetResourceString("ToolSet_RapidOrtho"), "");
            Toolset Photogrammetry = new Toolset(partNumber + "-5", AssemblyContext.GetResourceString("ToolSet_Photogrammetry"), "");
            Toolset DSS = new Toolset(partNumber + "-6", AssemblyContext.GetResourceString("ToolSet_DSS"), "");
            Toolset SAR = new Toolset(partNumber + "-7", AssemblyContext.GetResourceString("ToolSet_SAR"), "");
            Toolset Lidar = new Toolset(partNumber + "-8", AssemblyContext.GetResourceString("ToolSet_Lidar"), "");
            Toolset GnssInertial = new Toolset(partNumber + "-9", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SmartBase"), "");
            Toolset GnssInertial10 = new Toolset(partNumber + "-10", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SmartBase_10"), "");
// ReSharper disable UnusedVariable
            Toolset EO = new Toolset(partNumber + "-11", AssemblyContext.GetResourceString("ToolSet_EO"), "");
// ReSharper restore UnusedVariable
            Toolset EOQC = new Toolset(partNumber + "-12", AssemblyContext.GetResourceString("ToolSet_EO_QC"), "");
            Toolset Oblique = new Toolset(partNumber + "-15", AssemblyContext.GetResourceString("ToolSet_Oblique"), "");
            Toolset GnssInertial20 = new Toolset(partNumber + "-20", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SingleBase"), "");
            Toolset SmartBase = new Toolset(partNumber + "-23", AssemblyContext.GetResourceString("ToolSet_SmartBase"), "");

            // These entries are all non-demo, and the map's own demo flags are never read:
            // Toolsets takes demo state from its input and GetOptions takes it from the toolset.
            OptionStateCollection restRapidOrtho = new OptionStateCollection(Option.SmartBase, Option.RapidOrthoFull);
            OptionStateCollection restPhotoGrammetry = new OptionStateCollection(Option.SmartBase, Option.PhotoHydroFull, Option.PhotoPro, Option.SturdyHarden);
            OptionStateCollection restDSS = new OptionStateCollection(Option.DSS_Full);
            OptionStateCollection restSAR = new OptionStateCollection(Option.SARFull);
            OptionStateCollection restLIDAR = new OptionStateCollection(Option.TopoLite);
            OptionStateCollection restGnssInertialBase = new OptionStateCollection(Option.GNSSInertialSingleBaseFull, Option.GNSSInertialSingleBase, Option.SmartBase);
            OptionStateCollection restEOQC = new OptionStateCollection(Option.SmartBase, Option.GnssInertialLowCost);
            OptionStateCollection restOblique = new OptionStateCollection(Option.ObliqueHydro);
            OptionStateCollection restGNSSInertialSingleBaseFull = new OptionStateCollection(Option.GNSSInertialSingleBaseFull, Option.SmartBase);
            OptionStateCollection restSmart = new OptionStateCollection(Option.GNSSInertialSingleBase);

            Map.Add(RapidOrtho, restRapidOrtho);
            Map.Add(Photogrammetry, restPhotoGrammetry);
            Map.Add(DSS, restDSS);
            Map.Add(SAR, restSAR);
            Map.Add(Lidar, restLIDAR);
            Map.Add(GnssInertial, restGnssInertialBase);
            // GnssInertial and GnssInertial10 share one OptionStateCollection instance, so a
            // change to either entry's options shows in both. Because their option sets are equal,
            // whichever one Toolsets tries first claims those options, and the other is always
            // skipped.
            Map.Add(GnssInertial10, restGnssInertialBase);
            Map.Add(EOQC, restEOQC);
            Map.Add(Oblique, restOblique);
            Map.Add(GnssInertial20, restGNSSInertialSingleBaseFull);
            Map.Add(SmartBase, restSmart);

        }
        /// <summary>
        /// Internal, so instances are created only within this assembly; the map is complete once
        /// the constructor returns.
        /// </summary>
        internal ToolsetOptionsAV(string partNumber)
        {
            Init(partNumber);
        }
    }
}
