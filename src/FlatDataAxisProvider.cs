/*
 * Builds and caches one OLAP axis, a list of tuples over an ordered list of hierarchies and at
 * most a measure list, on top of a flat data provider, through a per-axis helper that fetches
 * level members, fills tuples and tracks row metadata per position. Callers request changes with
 * ResetAxis or ResetAxisMetadata, and these only set flags while an axis exists; the next
 * GenerateAxis call applies them. A new element order that keeps a leading prefix of the old one
 * reuses the old helper's root positions and refetches members only for the changed hierarchies.
 * Every build completes a TaskCompletionSource from a continuation, and failures are forwarded to
 * the returned task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Olap.Core.Data;
using System.Threading.Tasks;
using Tuple = Infragistics.Olap.Core.Data.Tuple;

namespace Infragistics.Olap.Core
{
    internal class FlatDataAxisProvider : IFlatDataAxisProvider
    {
        /// <summary>
        /// Current element order of the axis, with MeasureList entries included; the helper was
        /// sized from its count.
        /// </summary>
        IList<ICoreOlapElement> _axisElements;
        FlatDataAxisProviderHelper _providerHelper;
        CubeMetaItemsCache _cubeCache;
        /// <summary>
        /// Pending inputs for a deferred reset, read by ResetAxisImpl: the new element order and
        /// the axis it replaces.
        /// </summary>
        IList<ICoreOlapElement> _resetAxisElements;
        Axis _prevAxisState;
        /// <summary>
        /// Deferred-work flags that the next GenerateAxis consumes and clears.
        /// </summary>
        bool _resetAxis;
        bool _resetMetadata;

        public FlatDataAxisProvider(IFlatDataProvider dataProvider,
            IList<ICoreOlapElement> axisElements, CubeMetaItemsCache cubeCache)
        {
            _cubeCache = cubeCache;
            // The cast requires the concrete FlatDataProvider and throws InvalidCastException for
            // any other implementation.
            this.DataProvider = (FlatDataProvider)dataProvider;
            // Copies the list, so later changes to the caller's list do not alter this axis.
            _axisElements = new List<ICoreOlapElement>(axisElements);
            _providerHelper = new FlatDataAxisProviderHelper(dataProvider, axisElements.Count, cubeCache);
        }

        public FlatDataProvider DataProvider { get; private set; }

        public Axis Axis { get; set; }

        public PositionResolver<string, object> PositionResolver
        {
            // Read from whichever helper is current, so it changes each time the helper is
            // replaced.
            get { return _providerHelper.PositionResolver; }
        }

        public void ResetAxis(IList<ICoreOlapElement> axisElements)
        {
            // With a built axis the change is only recorded, and GenerateAxis applies it. Without
            // one, the helper is rebuilt at once and the next GenerateAxis builds from scratch.
            if (this.Axis != null)
            {
                _prevAxisState = this.Axis;
                _resetAxisElements = new List<ICoreOlapElement>(axisElements);
                _resetAxis = true;
            }
            else
            {
                _providerHelper = new FlatDataAxisProviderHelper(this.DataProvider, axisElements.Count, _cubeCache);
                _axisElements = axisElements;
            }
        }

        public void ResetAxisMetadata()
        {
            if (this.Axis != null)
            {
                // Ignored when no axis exists, because the next build reads fresh metadata anyway.
                _resetMetadata = true;
            }
        }

        private Task<Axis> ResetAxisImpl(string axisName)
        {
            _resetAxis = false;

            var newAxisElements = _resetAxisElements;
            var prevAxis = _prevAxisState;

            var tcs = new TaskCompletionSource<Axis>();
            
            // Measure lists are named after the measures dimension, so a MeasureList in the same
            // slot compares equal across resets.
            var prevElementNames = new List<string>();
            for (var i = 0; i < _axisElements.Count; i++)
            {
                var currElement = _axisElements[i];
                //use fake name for Measures
                if (currElement is MeasureList)
                    prevElementNames.Add(this.DataProvider.SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name);
                else
                    prevElementNames.Add(currElement.UniqueName);
            }

            _axisElements = newAxisElements;
            var newElementNames = new List<string>();
            var axisLevelMemberCount = new List<KeyValuePair<string, int>>();
        
            for (var i = 0; i < _axisElements.Count; i++)
            {
                var currElement = _axisElements[i];
                //use fake name for Measures
                if (currElement is MeasureList)
                    newElementNames.Add(this.DataProvider.SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name);
                else
                {
                    newElementNames.Add(currElement.UniqueName);
                    // Only hierarchies ask for level members. The measure list has no entry, so
                    // this list can be shorter than the element list.
                    axisLevelMemberCount.Add(new KeyValuePair<string, int>(currElement.UniqueName, 0));
                }
            }

            var levelMembersToRetrieve = new List<KeyValuePair<string, int>>();
            if (prevElementNames.Count > 0)
            {
                // Finds the last index of the common leading prefix of the old and new names.
                // Example: old [A, B, C] and new [A, B, D] give 1; a new first element gives -1.
                var validToIndex = -1;

                for (var i = 0; i < newElementNames.Count; i++)
                {
                    if (i == prevElementNames.Count || prevElementNames[i] != newElementNames[i])
                        break;
                    validToIndex = i;
                }                

                // axisLevelMemberCount leaves the measures out: count the hierarchies that stay valid
                var validLevelCount = _axisElements.Take(validToIndex + 1).Count(e => !(e is MeasureList));
                // Example: old [A, Measures] and new [A, Measures, B] give validToIndex 1 and
                // validLevelCount 1, so only B is fetched. When every hierarchy stays valid, all
                // of them are fetched.
                if (validLevelCount < axisLevelMemberCount.Count)
                {
                    for (var i = validLevelCount; i < axisLevelMemberCount.Count; i++)
                    {
                        levelMembersToRetrieve.Add(axisLevelMemberCount[i]);
                    }
                }
                else
                {
                    levelMembersToRetrieve = axisLevelMemberCount;
                }

                var tuplePrototype = new AxisMember[_axisElements.Count];
                IList<Tuple> tuples = new List<Tuple>();
                
                _providerHelper.GetLevelMembers(levelMembersToRetrieve)
                .ContinueWith(
                (t) =>
                {
                    try
                    {
                        // Passes the previous axis name, not axisName, so a reset axis keeps its
                        // old name. resetHelper true replaces the helper for the new element
                        // count.
                        ResetAxisState(validToIndex, newAxisElements, tuplePrototype, t.Result, tuples, prevAxis.Name, tcs, true);
                    }
                    catch (Exception e)
                    {
                        // If GetLevelMembers failed, t.Result rethrows that failure as an
                        // AggregateException, and it arrives here and faults the returned task.
                        tcs.SetException(e);
                    }
                });

                return tcs.Task;
            }
            else
            {
                
                // With no previous elements nothing can be reused, so the axis is built from
                // scratch. _resetAxis is already cleared, so GenerateAxis takes its normal path.
                _providerHelper = new FlatDataAxisProviderHelper(this.DataProvider, _axisElements.Count, _cubeCache);
                this.Axis = null;
                return GenerateAxis(axisName);
            }
        }

        public Task<Axis> GenerateAxis(string axisName)
        {
            if (this._resetMetadata || this._resetAxis)
            {
                Task<Axis> ret = null;
                // When both flags are set, both resets run in this order, and only the
                // ResetAxisImpl task is returned. The metadata reset still refreshes row metadata
                // on the current helper first.
                if (this._resetMetadata)
                {
                    ret = this.ResetAxisMetadataImpl(axisName);
                }
                if (this._resetAxis)
                {
                    ret = this.ResetAxisImpl(axisName);
                }
                return ret;
            }
            else
            {
                var tcs = new TaskCompletionSource<Axis>();
                if (this.Axis != null)
                {
                    // Returns the cached axis until a reset clears or replaces it.
                    tcs.SetResult(this.Axis);
                    return tcs.Task;
                }
                var tuplePrototype = new AxisMember[_axisElements.Count];
                var elementNames = new List<string>();
                IList<Tuple> tuples = new List<Tuple>();
                var axisLevelMemberCount = new List<KeyValuePair<string, int>>();
                // The continuation uses this captured list, so a later reassignment of
                // _axisElements does not change the axis being built.
                var axisElements = _axisElements;

                for (var i = 0; i < _axisElements.Count; i++)
                {
                    var currElement = _axisElements[i];
                    //use fake name for Measures
                    if (currElement is MeasureList)
                        elementNames.Add(this.DataProvider.SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name);
                    else
                    {
                        elementNames.Add(currElement.UniqueName);
                        axisLevelMemberCount.Add(new KeyValuePair<string, int>(currElement.UniqueName, 0));
                    }
                }

                // Passes the full rows list, without the IsExcluded filter that ResetAxisState
                // applies when it rebuilds.
                var rowsMetadata = this.DataProvider.TableMetadata.RowsMetadataList;

                this._providerHelper.GetLevelMembers(axisLevelMemberCount)
                    .ContinueWith(
                    (t) =>
                    {
                        try
                        {
                            _providerHelper.FillAxis(axisElements, 0, tuplePrototype,
                                t.Result,
                                rowsMetadata, null, tuples);

                            // Caches the finished axis, so later calls return it without
                            // refetching.
                            this.Axis = new Axis(tuples, axisElements.Count) { Name = axisName };

                            tcs.SetResult(this.Axis);
                        }
                        catch (Exception e)
                        {
                            tcs.SetException(e);
                        }
                    });

                return tcs.Task;
            }
        }

        void ResetAxisState(int validToIndex, IList<ICoreOlapElement> axisElements, AxisMember[] tuplePrototype,
            IDictionary<string, IEnumerable<Member>> levelMembers, IList<Tuple> tuples, string axisName, TaskCompletionSource<Axis> tcs,
            bool resetHelper)
        {
            // Taken before the helper may be replaced, so the root positions come from the
            // previous axis.
            var posResolver = this.PositionResolver;

            if (resetHelper)
            {
                _providerHelper = new FlatDataAxisProviderHelper(this.DataProvider, axisElements.Count, _cubeCache);
            }

            // Reuses the previous root positions from the valid prefix onward when both exist.
            // Otherwise it fills the whole axis from index 0 using only the non-excluded rows.
            if(validToIndex > -1 && posResolver.RootPositionInfo.Count > 0)
            {
                this._providerHelper.FillAxis(axisElements, validToIndex, posResolver.RootPositionInfo, tuplePrototype,
                    levelMembers, tuples);
            }
            else
            {
                var rowsMetadata = this.DataProvider.TableMetadata.RowsMetadataList.Where(r => !r.IsExcluded ).ToList();

                this._providerHelper.FillAxis(axisElements, 0, tuplePrototype,
                    levelMembers,
                    rowsMetadata, null, tuples);
            }

            this.Axis = new Axis(tuples, axisElements.Count) { Name = axisName };

            tcs.SetResult(this.Axis);
        }

        public void AddTuples(IList<KeyValuePair<Tuple, IList<RowMetadata>>> tupleMetadataItems)
        {
            // Row metadata is attached to positions of a built axis, so an axis must exist first.
            // ExtendWith inherits this requirement.
            if (this.Axis == null)
                throw new InvalidOperationException();

            foreach (var item in tupleMetadataItems)
            {
                 this._providerHelper.SetTupleRowsMetadata(item.Key, item.Value);
            }
        }

        public void ExtendWith(FlatDataPartialAxisProvider partialAxisProvider)
        {
            var list = new List<KeyValuePair<Tuple, IList<RowMetadata>>>();

            // Pairs each position from the partial provider with its row metadata and records them
            // on this axis in one AddTuples call.
            foreach (Tuple metadataItem in partialAxisProvider.GetPositionsMetadata())
            {
                var rowsMetadata = partialAxisProvider.GetTupleRowsMetadata(metadataItem);
                list.Add(new KeyValuePair<Tuple, IList<RowMetadata>>(metadataItem, rowsMetadata));
            }

            this.AddTuples(list);
        }


        private Task<Axis> ResetAxisMetadataImpl(string axisName)
        {
            _resetMetadata = false;
            var tcs = new TaskCompletionSource<Axis>();

            var cubeRowsMetadata = new List<KeyValuePair<Tuple, IList<RowMetadata>>>();

            // Requeries row metadata for every current position from the data provider, using its
            // members and item count, and drops excluded rows so the helper holds fresh data.
            for (int i = 0; i < _providerHelper.PositionResolver.Positions.Count; i++)
            {
                var tuple = (Tuple)_providerHelper.PositionResolver.Positions[i];
                var rowsMetadata = this.DataProvider.GetRowsMetadata(tuple.Members.ToArray(), tuple.ItemsCount)
                    .Where(rm => !rm.IsExcluded).ToList();
                cubeRowsMetadata.Add(
                    new KeyValuePair<Tuple, IList<RowMetadata>>(
                        tuple, rowsMetadata));
            }

            // With no positions there is nothing to record, so AddTuples, which requires an axis,
            // is skipped.
            if (cubeRowsMetadata.Count > 0)
            {
                this.AddTuples(cubeRowsMetadata);
            }

            var tuplePrototype = new AxisMember[_axisElements.Count];
            var axisLevelMemberCount = new List<KeyValuePair<string, int>>();

            for (var i = 0; i < _axisElements.Count; i++)
            {
                var currElement = _axisElements[i];
                if (!(currElement is MeasureList))
                    axisLevelMemberCount.Add(new KeyValuePair<string, int>(currElement.UniqueName, 0));
            }

            this._providerHelper.GetLevelMembers(axisLevelMemberCount)
                .ContinueWith(
                (t) =>
                {
                    try
                    {
                        // Marks every element valid and keeps the helper (resetHelper false), so
                        // the axis is refilled from the helper's own root positions and refreshed
                        // metadata into a new tuple list. With no elements, validToIndex is -1 and
                        // the axis is rebuilt from the rows.
                        ResetAxisState(_axisElements.Count - 1, _axisElements, tuplePrototype, t.Result,
                            new List<Tuple>(), axisName, tcs, false);
                    }
                    catch (Exception e)
                    {
                        tcs.SetException(e);
                    }
                });

            return tcs.Task;
        }

        public IList<RowMetadata> GetTupleRowsMetadata(Tuple tuple)
        {
            // Reads from the current helper, which holds metadata recorded through AddTuples since
            // it was last replaced.
            return this._providerHelper.GetTupleRowsMetadata(tuple);
        }
    }
}
