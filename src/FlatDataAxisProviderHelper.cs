/*
 * Builds the positions of an OLAP axis from flat data rows: it resolves the members of each
 * requested hierarchy level, taking them from the cube cache or discovering them asynchronously,
 * then walks the axis elements recursively to combine members into tuples. Each tuple that reaches
 * the last axis element is registered in Positions, and the row metadata that backs it is stored
 * in _tupleMetadataItems under the same index. The result of GetLevelMembers is the
 * rootLevelMembers dictionary that the public FillAxis overloads consume, so level members must be
 * fetched before the axis is filled. Every FillAxis path, and SetTupleRowsMetadata, adds to the
 * dictionary and to Positions together so that the two stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Infragistics.Olap.Core.Data;
using System.Threading.Tasks;
using Tuple = Infragistics.Olap.Core.Data.Tuple;


namespace Infragistics.Olap.Core
{
    /// <summary>
    /// Provides base functionality for the full and partial axis providers.
    /// </summary>
    internal class FlatDataAxisProviderHelper
    {
        /// <summary>
        /// Gets the positions collection.
        /// </summary>
        /// <value>The positions collection.</value>
        public IList<IPosition<string, object>> Positions { get; private set; }

        /// <summary>
        /// Serves level lookups by hierarchy and depth and the members already loaded per level;
        /// newly discovered members are added to it under a lock on this same instance.
        /// </summary>
        private CubeMetaItemsCache _cubeCache;
        /// <summary>
        /// Keys are indexes into Positions; a new entry is keyed by Positions.Count read just
        /// before the tuple is appended, so the key equals the index the tuple receives.
        /// </summary>
        private  IDictionary<int, IList<RowMetadata>> _tupleMetadataItems;


        /// <summary>
        /// Initializes a new instance of the <see cref="FlatDataAxisProviderHelper"/> class.
        /// </summary>
        /// <param name="dataProvider">The data provider.</param>
        /// <param name="axisTupleSize">Size of the axis tuple.</param>
        /// <param name="cubeCache">The cube cache.</param>
        public FlatDataAxisProviderHelper( IFlatDataProvider dataProvider, 
            int axisTupleSize,
            CubeMetaItemsCache cubeCache)
        {
            _cubeCache = cubeCache;
            // The cast throws InvalidCastException for any IFlatDataProvider that is not a
            // FlatDataProvider.
            DataProvider = (FlatDataProvider)dataProvider;
            _tupleMetadataItems = new Dictionary<int, IList<RowMetadata>>();

            // The resolver starts with an empty position list; GetPositionIndex on it is how every
            // method here decides whether a tuple is new or already registered.
            this.PositionResolver = new PositionResolver<string, object>(new List<IPosition<string, object>>(), axisTupleSize);
            // Tuples are appended through this property, and later lookups rely on
            // GetPositionIndex on the same resolver.
            this.Positions = this.PositionResolver.Positions;
        }

        /// <summary>
        /// Gets the data provider.
        /// </summary>
        /// <value>The data provider.</value>
        public FlatDataProvider DataProvider { get; private set; }

        /// <summary>
        /// Gets the position resolver.
        /// </summary>
        /// <value>The position resolver.</value>
        public PositionResolver<string, object> PositionResolver { get; private set; }

        /// <summary>
        /// Gets the tuple rows metadata.
        /// </summary>
        /// <param name="tuple">The tuple.</param>
        /// <returns>IList&lt;RowMetadata&gt;.</returns>
        public IList<RowMetadata> GetTupleRowsMetadata( Tuple tuple )
        {
            // Stays null when the tuple is unknown (index -1) or when no metadata was stored for
            // its index, so callers must handle a null result.
            IList<RowMetadata> metadataItems = null;
            var index = this.PositionResolver.GetPositionIndex(tuple);
            if (index > -1)
            {
                _tupleMetadataItems.TryGetValue(index, out metadataItems);
            }

            return metadataItems;
        }

        /// <summary>
        /// Sets the tuple rows metadata.
        /// </summary>
        /// <param name="tuple">The tuple.</param>
        /// <param name="metadataItems">The metadata items.</param>
        /// <returns>bool if the tuple was successfully added to the Positions collection.</returns>
        public bool SetTupleRowsMetadata(Tuple tuple, IList<RowMetadata> metadataItems)
        {
            // When the tuple is new, its metadata is stored under the index it will take; when it
            // exists, only the metadata is replaced and the stored tuple object is kept, unlike
            // the FillAxis paths, which also replace the tuple.
            var index = PositionResolver.GetPositionIndex(tuple);
            if (index == -1)
            {
                _tupleMetadataItems.Add( this.Positions.Count, metadataItems);
                this.Positions.Add( tuple );
                return true;
            }
            else
            {
                _tupleMetadataItems[index] = metadataItems;
                return false;
            }
        }


        /// <summary>
        /// Fills the axis.
        /// </summary>
        /// <param name="axisElements">The axis elements.</param>
        /// <param name="validToIndex">Index of the valid to.</param>
        /// <param name="hostPositionItem">The host position item.</param>
        /// <param name="tuplePrototype">The tuple prototype.</param>
        /// <param name="rootLevelMembers">The root level members.</param>
        /// <param name="tuples">The tuples.</param>
        public void FillAxis(IList<ICoreOlapElement> axisElements, 
                                int validToIndex,
                                PositionItemInfo<string, object> hostPositionItem,
                                AxisMember[] tuplePrototype, 
                                IDictionary<string, IEnumerable<Member>> rootLevelMembers, 
                                IList<Tuple> tuples)
        {
            // Only position items at the host's minimum depth are processed here; deeper items are
            // reached through the ParentKey walks below.
            var depthMin = hostPositionItem.PositionItemDepthMin;
            var rootPosItems = hostPositionItem.Values.Where(pi => pi.PositionItemDepth <= depthMin);
            foreach ( var positionItemInfo in rootPosItems)
            {
                int toIndex = positionItemInfo.PositionItemIndex;
                // An item is filled directly when it sits at the element index being filled or
                // when its Count is zero; in the second case validToIndex moves to that item's
                // index, so later iterations compare against the new value.
                if (toIndex == validToIndex || positionItemInfo.Count == 0)
                {
                    if (positionItemInfo.Count == 0)
                        validToIndex = positionItemInfo.PositionItemIndex;

                    // The private overload queries rows for this item and either finishes the
                    // tuple or passes control to the element-by-element FillAxis.
                    FillAxis(hostPositionItem, positionItemInfo, tuplePrototype, axisElements, validToIndex, rootLevelMembers, tuples);
                }
                else
                {
                    // Otherwise this item's member is fixed into a copy of the prototype and the
                    // item itself becomes the host for a recursive pass, followed by one pass for
                    // each of its direct children.
                    var tPrototype = GenerateTuplePrototype(axisElements, tuplePrototype, positionItemInfo);
                    FillAxis(axisElements, validToIndex, positionItemInfo, tPrototype, rootLevelMembers, tuples);

                    foreach (var pi in hostPositionItem.Values.Where(pi => pi.ParentKey == positionItemInfo.Key))
                    {
                        var tPrototypeChild = GenerateTuplePrototype(axisElements, tuplePrototype, pi);
                        FillAxis(axisElements, validToIndex, pi, tPrototypeChild, rootLevelMembers, tuples);
                    }
                }

            }
        }

        private void FillAxis(  PositionItemInfo<string, object> hostPositionItem,
                                PositionItemInfo<string, object> positionItemInfo,
                                AxisMember[] tuplePrototype, IList<ICoreOlapElement> axisElements, int validToIndex, IDictionary<string, IEnumerable<Member>> rootLevelMembers, IList<Tuple> tuples)
        {
            // The member is cloned so that assigning Position to the tuple's members later does
            // not change the position item's own member.
            var am = ((AxisMember)positionItemInfo.PositionItem).Clone();
            // Each call works on its own array copy, so sibling and child calls never overwrite
            // each other's prototype slots.
            var tp = new AxisMember[axisElements.Count];
            Array.Copy(tuplePrototype, 0, tp, 0, axisElements.Count);
            tp[positionItemInfo.PositionItemIndex] = am;

            // The second argument is the count of leading tuple members the rows are matched
            // against; for an item at index 1 this is 2, covering members 0 and 1.
            var rm = DataProvider.GetRowsMetadata(tp, positionItemInfo.PositionItemIndex + 1).ToList();

            // With no matching rows nothing is registered for this item and its children are not
            // visited, even when it is expanded.
            if (rm.Count > 0)
            {
                // When elements remain after validToIndex, the matching rows are passed on as the
                // filter for the next element; for example, with 3 axis elements and validToIndex
                // 0, filling continues at element 1.
                if (validToIndex < axisElements.Count - 1)
                {
                    FillAxis(axisElements, validToIndex + 1, tp, rootLevelMembers, rm, null, tuples);
                }
                else
                {
                    var tuple = new Tuple(tp);
                    // Only non-excluded rows are stored as the tuple's metadata, while the
                    // complete rm list is what was used to decide that the item has rows.
                    var rowsMetadata = rm.Where(r => !r.IsExcluded).ToList();

                    var index = this.PositionResolver.GetPositionIndex(tuple);
                    if (index == -1)
                    {
                        this._tupleMetadataItems.Add(Positions.Count, rowsMetadata);
                        this.Positions.Add(tuple);
                    }
                    else
                    {
                        this._tupleMetadataItems[index] = rowsMetadata;
                        // An existing position is replaced by the new tuple object, so Position on
                        // the members and the Positions entry refer to the same instance.
                        this.Positions[index] = tuple;
                    }
                    foreach (var tpItem in tp)
                    {
                        tpItem.Position = tuple;
                    }
                        
                    // The tuple is always registered as a position, but it is added to the output
                    // list only when at least one of its rows is not excluded.
                    if (rowsMetadata.Count > 0)
                        tuples.Add(tuple);
                }

                // Children are filled with the caller's prototype rather than tp, so each child's
                // own member is placed at its index on a fresh copy.
                if (positionItemInfo.IsExpanded)
                {
                    foreach (var pi in hostPositionItem.Values.Where(pi => pi.ParentKey == positionItemInfo.Key))
                    {
                        FillAxis(hostPositionItem, pi, tuplePrototype, axisElements, validToIndex, rootLevelMembers, tuples);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the axis.
        /// </summary>
        /// <param name="axisElements">The axis elements.</param>
        /// <param name="elementIndex">Index of the element.</param>
        /// <param name="tuplePrototype">The tuple prototype.</param>
        /// <param name="rootLevelMembers">The root level members.</param>
        /// <param name="rowsMetadata">The rows metadata.</param>
        /// <param name="parentUniqueName">Name of the parent unique.</param>
        /// <param name="tuples">The tuples.</param>
        public void FillAxis(IList<ICoreOlapElement> axisElements, 
                                int elementIndex, 
                                AxisMember[] tuplePrototype, 
                                IDictionary<string, IEnumerable<Member>> rootLevelMembers, 
                                IEnumerable<RowMetadata> rowsMetadata, 
                                string parentUniqueName,
                                IList<Tuple> tuples)
        {
            // Handles a single axis element at elementIndex and recurses to elementIndex + 1 until
            // the last element, where tuples are completed.
            var element = axisElements[elementIndex];
            if (element is Hierarchy) 
            {
                //Hierarchy axis
                if ( !rootLevelMembers.ContainsKey(element.UniqueName))
                    return;

                // The members come from the GetLevelMembers result; a hierarchy missing from that
                // dictionary ends this branch without adding anything.
                var addedRootLevelMembers = rootLevelMembers[element.UniqueName];
                // Only the top call can pass a parent name, because each recursive call passes
                // null, so the parent filter narrows the first element only.
                if (parentUniqueName != null)
                    addedRootLevelMembers = addedRootLevelMembers.Where(m => m.ParentUniqueName == parentUniqueName);

                if (addedRootLevelMembers == null)
                    return;

                {
                    foreach (Member levelMember in addedRootLevelMembers)
                    {
                        int memberId;
                        // The member's unique name is converted to the numeric id that row
                        // metadata stores for each level.
                        DataProvider.TryGetMemberId(levelMember.UniqueName, out memberId);
                        // This keeps the rows whose id for this member's level equals the member
                        // id; if 10 rows arrive and 3 carry this id, only those 3 go on to the
                        // next element.
                        var rm = rowsMetadata.Where(drm => drm.GetMemberId( levelMember.LevelUniqueName) == memberId).ToList();
                        if (rm.Count > 0)
                        {
                            // The prototype is copied per member so that each member builds its
                            // own tuple.
                            AxisMember[] tp = new AxisMember[axisElements.Count];
                            Array.Copy(tuplePrototype, 0, tp, 0, axisElements.Count);
                            var am = new AxisMember()
                            {
                                Caption = levelMember.Caption,
                                HierarchyUniqueName = levelMember.HierarchyUniqueName,
                                LevelNumber = levelMember.LevelDepth,
                                LevelUniqueName = levelMember.LevelUniqueName,
                                UniqueName = levelMember.UniqueName,
                                DisplayInfo = (uint)levelMember.ChildrenCardinality
                            };
                            // The parent name and the member id travel with the axis member as
                            // string properties.
                            am.Properties.Add("PARENT_UNIQUE_NAME", levelMember.ParentUniqueName);
                            am.Properties.Add("memberId", memberId.ToString());


                            var hierarchy = element as Hierarchy;
                            if (hierarchy != null)
                            {
                                // When the hierarchy supplies a sort-key callback, it computes the
                                // member's SortKey from the member and its caption.
                                var callback = hierarchy.SortKeyCallback;
                                if (callback != null)
                                    am.SortKey = callback(levelMember, am.Caption);
                            }

                            tp[elementIndex] = am;

                            // At the last element the tuple is complete; otherwise recursion
                            // continues with the narrowed rows, so every element further filters
                            // the rows reaching the finished tuple.
                            if (elementIndex == axisElements.Count - 1)
                            {
                                var includedRowsMetadata = rm.Where(r => !r.IsExcluded).ToList();
                                var tuple = new Tuple(tp);

                                var index = this.PositionResolver.GetPositionIndex(tuple);
                                if (index == -1)
                                {
                                    // The key is taken from Positions.Count before the Add,
                                    // keeping the metadata key equal to the new tuple's index.
                                    this._tupleMetadataItems.Add(Positions.Count, includedRowsMetadata);
                                    this.Positions.Add(tuple);
                                }
                                else
                                {
                                    this._tupleMetadataItems[index] = includedRowsMetadata;
                                    this.Positions[index] = tuple;
                                }

                                foreach ( var tpItem in tp)
                                {
                                    tpItem.Position = tuple;
                                }
                                 
                                // A tuple whose rows are all excluded stays registered as a
                                // position but is left out of the output list.
                                if (includedRowsMetadata.Count > 0)
                                    tuples.Add(tuple);

                            }
                            else
                                FillAxis(axisElements, elementIndex + 1, tp, rootLevelMembers, rm, null, tuples);
                        }
                    }
                }
            }
            else if (element is MeasureList)
            {
                // Measures do not filter rows: every measure produces a branch, and all of them
                // receive the same incoming rowsMetadata.
                foreach (Measure measure in ((MeasureList)element).Measures)
                {
                    AxisMember[] tp = new AxisMember[axisElements.Count];
                    Array.Copy(tuplePrototype, 0, tp, 0, axisElements.Count);
                    // Measure members get the measures dimension name in bracketed form as their
                    // hierarchy name and level number 0.
                    var am = new AxisMember()
                    {
                        Caption = measure.Caption,
                        HierarchyUniqueName = this.EnsureNamePattern( DataProvider.SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name ),
                        LevelNumber = 0,
                        UniqueName = measure.UniqueName
                    };
                    tp[elementIndex] = am;

                    if (elementIndex == axisElements.Count - 1)
                    {
                        var tuple = new Tuple(tp);
                        // Excluded rows are dropped only here, at the last element, as in the
                        // hierarchy branch.
                        var rm = rowsMetadata.Where( r => !r.IsExcluded).ToList();

                        var index = this.PositionResolver.GetPositionIndex( tuple);
                        if ( index == -1)
                        {
                            this._tupleMetadataItems.Add( Positions.Count, rm);
                            this.Positions.Add(tuple);
                        }
                        else
                        {
                            this._tupleMetadataItems[index] = rm;
                            this.Positions[index] = tuple;
                        }
                        foreach (var tpItem in tp)
                        {
                            tpItem.Position = tuple;
                        }
                        if ( rm.Count > 0)
                            tuples.Add(tuple);

                    }
                    else
                        FillAxis(axisElements, elementIndex + 1, tp, rootLevelMembers, rowsMetadata, null, tuples);
                }
            }
        }

        /// <summary>
        /// Gets the level members.
        /// </summary>
        /// <param name="axisElements">The axis elements.</param>
        /// <returns>Task&lt;IDictionary&lt;string, IEnumerable&lt;Member&gt;&gt;&gt;.</returns>
        public Task<IDictionary<string, IEnumerable<Member>>> GetLevelMembers(IList<KeyValuePair<string, int>> axisElements)
        {
            // With no hierarchies requested, an already completed task carrying an empty
            // dictionary is returned.
            if ( axisElements.Count == 0)
            {
                var empty = new TaskCompletionSource<IDictionary<string, IEnumerable<Member>>>();
                empty.SetResult( new Dictionary<string, IEnumerable<Member>>());
                return empty.Task;
            }


            // Maps each hierarchy name to the cached level at the requested depth.
            var hierarchyLevels = new Dictionary<string, Level>();
            for (int i = 0; i < axisElements.Count; i++)
            {
                var hierarchyName = axisElements[i].Key;
                var levelDepth = axisElements[i].Value;
                // Levels are found by matching both hierarchy name and depth; FirstOrDefault
                // yields null when no cached level matches.
                var level = _cubeCache.LevelItems.Where(e => e.HierarchyUniqueName == hierarchyName && e.Depth == levelDepth).FirstOrDefault();
                // When a hierarchy appears more than once, the first requested depth wins and
                // later ones are ignored.
                if (!hierarchyLevels.ContainsKey(hierarchyName))
                {
                    hierarchyLevels.Add(hierarchyName, level);
                }
            }
            return GetLevelMembers(hierarchyLevels);
        }

        /// <summary>
        /// Wraps a name in square brackets where they are absent: "Measures" becomes "[Measures]",
        /// "[Measures" becomes "[Measures]", and "[Measures]" is returned unchanged.
        /// </summary>
        private string EnsureNamePattern(string name)
        {
            if (name.Substring(0, 1) != "[")
                name = '[' + name;
            if (name.Substring(name.Length - 1, 1) != "]")
                name = name + ']';
            return name;
        }


        /// <summary>
        /// Gets the level members.
        /// </summary>
        /// <param name="hierarchyLevels">The hierarchy levels.</param>
        /// <returns>Task&lt;IDictionary&lt;string, IEnumerable&lt;Member&gt;&gt;&gt;.</returns>
        private Task<IDictionary<string, IEnumerable<Member>>> GetLevelMembers(IDictionary<string, Level> hierarchyLevels)
        {
            // Splits the hierarchies into those whose level members are already loaded in the
            // cache and those that must be discovered from the provider.
            var existingMembers = new Dictionary<string, IEnumerable<Member>>();
            var hierarchyNames = new List<string>();
            IList<Member> members = null;
            foreach (var kv in hierarchyLevels)
            {
                var uniqueName = kv.Value.UniqueName;

                // A level counts as cached only when it is marked loaded and its members can be
                // read; members is written by reference on success.
                if (_cubeCache.IsLevelLoaded(uniqueName) && _cubeCache.TryGetMembersForLevel(uniqueName, ref members))
                {
                    existingMembers.Add(kv.Key, members);
                }
                else
                {
                    hierarchyNames.Add(kv.Key);
                }
            }

            // When every level is cached, no discovery runs and a completed task with the cached
            // members is returned.
            if (hierarchyNames.Count == 0)
            {
                var existingTask = new TaskCompletionSource<IDictionary<string, IEnumerable<Member>>>();
                existingTask.SetResult(existingMembers);
                return existingTask.Task;
            }

            // Task i belongs to hierarchyNames[i]; the continuation depends on this positional
            // pairing to match results to hierarchies.
            var tasks = new Task[hierarchyNames.Count];
            var i = 0;
            foreach (var hierarchyName in hierarchyNames)
            {
                IList<KeyValueItem> restrictions = new List<KeyValueItem>();
                // Each discovery is restricted by the level's unique name, so only members of that
                // level are requested.
                restrictions.Add(new KeyValueItem() { Key = "LEVEL_UNIQUE_NAME", Value = hierarchyLevels[hierarchyName].UniqueName });
                tasks[i] = DataProvider.DiscoverMembersAsync(null, restrictions);
                i++;
            }

            var factory = new TaskFactory();
            // The combining step runs after all discovery tasks have finished, including faulted
            // ones, and returns the merged dictionary.
            return factory.ContinueWhenAll(tasks, t => this.GetLevelMembers(t, hierarchyNames, existingMembers));
        }


        /// <summary>
        /// Gets the level members.
        /// </summary>
        /// <param name="tasks">The tasks.</param>
        /// <param name="hierarchyNames">The hierarchy names.</param>
        /// <param name="existingMembers">The existing members.</param>
        /// <returns>IDictionary&lt;string, IEnumerable&lt;Member&gt;&gt;.</returns>
        private IDictionary<string, IEnumerable<Member>> GetLevelMembers(Task[] tasks, List<string> hierarchyNames,  IDictionary<string, IEnumerable<Member>> existingMembers)
        {
            // The lock on the cube cache keeps concurrent continuations from adding members to it
            // at the same time.
            Monitor.Enter(this._cubeCache);
            try
            {
                for (int i = 0; i < hierarchyNames.Count; i++)
                {
                    var hierarchyName = hierarchyNames[i];
                    // Cached hierarchies already in the dictionary are skipped, so Add never meets
                    // a duplicate key from this loop.
                    if ( !existingMembers.ContainsKey(hierarchyName))
                    {
                        // Reading Result on a faulted or canceled discovery rethrows as an
                        // AggregateException; the lock is still released by the finally block.
                        var members = ((Task<IEnumerable<Member>>)tasks[i]).Result;
                        foreach (var member in members)
                        {
                            // Each discovered member is added to the cache, so a later call for
                            // the same level can take it from the cache.
                            this._cubeCache.AddMember(member);
                        }
                        existingMembers.Add(hierarchyName, members);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this._cubeCache);
            }
            return existingMembers;
        }

        /// <summary>
        /// Gets the hierarchy levels.
        /// </summary>
        /// <param name="tasks">The tasks.</param>
        /// <param name="levelIndexes">The level indexes.</param>
        /// <returns>IDictionary&lt;System.String, Level&gt;.</returns>
        private IDictionary<string, Level> GetHierarchyLevels(Task[] tasks, IList<int> levelIndexes)
        {
            // Pairs each discovery result with its requested depth by position and keeps the first
            // matching level per hierarchy.
            IDictionary<string, Level> levels = new Dictionary<string, Level>();
            for (int i = 0; i < levelIndexes.Count; i++)
            {
                var discoverTask = ((Task<IEnumerable<Level>>)tasks[i]);
                // If any discovery task failed or was canceled, the whole result is null rather
                // than a partial dictionary.
                if (discoverTask.Exception != null || discoverTask.IsCanceled)
                    return null;
                var levelIndex = levelIndexes[i];
                var level = discoverTask.Result.Where(l => l.Depth == levelIndex).FirstOrDefault();
                if (level != null && !levels.ContainsKey(level.HierarchyUniqueName))
                {
                    levels.Add(level.HierarchyUniqueName, level);
                }
            }

            return levels;
        }
        #region misc


        /// <summary>
        /// Returns a copy of the prototype with a clone of the item's member placed at the item's
        /// index, the same construction used at the start of the private FillAxis.
        /// </summary>
        private static AxisMember[] GenerateTuplePrototype(IList<ICoreOlapElement> axisElements, AxisMember[] tuplePrototype, PositionItemInfo<string, object> positionItemInfo)
        {
            var am = ((AxisMember)positionItemInfo.PositionItem).Clone();
            var tp = new AxisMember[axisElements.Count];
            Array.Copy(tuplePrototype, 0, tp, 0, axisElements.Count);
            tp[positionItemInfo.PositionItemIndex] = am;
            return tp;
        }
        #endregion


    }
}
