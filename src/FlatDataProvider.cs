/*
 * Turns a flat in-memory collection of data items and caller-supplied cube metadata into an
 * OLAP-style source. It answers discover requests for cubes, dimensions, hierarchies, levels,
 * measures and members, and it evaluates query results by aggregating the data items behind each
 * cell. Metadata objects are built lazily on first request and cached in fields, and each Build
 * method first builds what it depends on: levels need hierarchies, hierarchies need dimensions,
 * and dimensions need cubes. Members come from grouping rows through per-level delegates, and each
 * new member gets a sequential integer id that is stamped on its rows, so later filtering only
 * compares ids. UpdateSelection marks rows as excluded through filter sources, and EvaluateResult
 * waits for both axis providers before computing cells from the rows at each row/column
 * intersection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Infragistics.Olap.Core.Data;
using Tuple = Infragistics.Olap.Core.Data.Tuple;

namespace Infragistics.Olap.Core
{
	/// <summary>
	/// One instance holds every cache, so discover calls, selection updates and result evaluation
	/// all share the same member ids and row metadata.
	/// </summary>
	internal class FlatDataProvider : IFlatDataProvider, IOlapDiscoverDataProvider
	{
		public const string DefaultMeasureGroup = "(All)";

		/// <summary>
		/// Serializes member creation in DiscoverMembers, because CreateMembersFromMembersMetadata
		/// writes into the shared member dictionaries and the id table.
		/// </summary>
		private object _locker = new object();
		private IList<Cube> _cubes;
		private IList<Dimension> _dimensions;
		private IList<Hierarchy> _hierarchies;
		private IList<Level> _levels;
		/// <summary>
		/// Maps a hierarchy unique name to its levels in depth order. It is recreated just before
		/// every BuildLevels call, because BuildLevels only appends to it.
		/// </summary>
		private IDictionary<string, IList<Level>> _hierarchyLevels;
		/// <summary>
		/// Maps a level unique name to the delegate that turns a data item into that level's member
		/// caption. A null caption means the item has no member at that level.
		/// </summary>
		private IDictionary<string, Func<object, string>> _levelMemberProviders;
		private IList<Measure> _measures;
		/// <summary>
		/// Maps a measure unique name to its aggregator. It is filled only by
		/// DiscoverMeasuresAsync, so that method must have run before results are evaluated with
		/// measures.
		/// </summary>
		private IDictionary<string, Func<IEnumerable, CellMetadata, object>> _measuresAggregators;
		/// <summary>
		/// Ids are assigned as the dictionary's count at insertion time. Members across all levels
		/// and hierarchies are therefore numbered 0, 1, 2 and so on, in creation order.
		/// </summary>
		private IDictionary<string, int> _memberIds = new Dictionary<string, int>();
		/// <summary>
		/// Maps a level unique name to a second dictionary from member unique name to Member.
		/// Created members are reused on later discover calls instead of being rebuilt.
		/// </summary>
		private IDictionary<string, IDictionary<string, Member>> _levelMembers;
		/// <summary>
		/// Captured by BuildDimensions in source order. BuildHierarchies and BuildLevels walk this
		/// list so their outputs line up by position.
		/// </summary>
		private IList<DimensionMetadata> _dimensionsMetadata;
		private IDictionary<string, IList<HierarchyMetadata>> _dimensionHierarchies;
		private IDictionary<string, DataMemberMetadata> _memberMetadata = new Dictionary<string, DataMemberMetadata>();
		private IDictionary<string, DataMemberMetadata> _selectedMemberMetadata = new Dictionary<string, DataMemberMetadata>();
		/// <summary>
		/// Maps a parent member unique name to those of its children that are selected while the
		/// parent itself is not. The whole map is replaced on every UpdateSelection.
		/// </summary>
		private IDictionary<string, IDictionary<string, DataMemberMetadata>> _excludedMembers = new Dictionary<string, IDictionary<string, DataMemberMetadata>>();

		/// <summary>
		/// Wraps the items in a TableMetadata. When cube metadata exists, it makes sure the
		/// measures dimension metadata exists and has a non-empty caption and name, filling
		/// "Measures" into the caller's metadata object. Later code builds names from that name
		/// without checking for null.
		/// </summary>
		public FlatDataProvider(IEnumerable itemsSource, DataSourceMetadata sourceMetadata)
		{
			ItemsSource = itemsSource;
			SourceMetadata = sourceMetadata;
			TableMetadata = new TableMetadata(itemsSource);

			if (sourceMetadata.CubeMetadata != null)
			{
				if (sourceMetadata.CubeMetadata.MeasuresDimensionMetadata == null)
				{
					sourceMetadata.CubeMetadata.MeasuresDimensionMetadata = new MeasuresDimensionMetadata()
					{
						Caption = "Measures",
						Name = "Measures"
					};
				}
				else
				{
					if (string.IsNullOrEmpty(sourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Caption))
					{
						sourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Caption = "Measures";
					}
					if (string.IsNullOrEmpty(sourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name))
					{
						sourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name = "Measures";
					}
				}
			}
		}

		public IEnumerable ItemsSource { get; private set; }

		public DataSourceMetadata SourceMetadata { get; set; }

		public TableMetadata TableMetadata { get; private set; }

		#region IOlapDiscoverDataProvider implementation
		/// <summary>
		/// Completes synchronously and ignores both properties and restrictions. The single cube
		/// list is built once and then returned from the cache.
		/// </summary>
		public Task<IEnumerable<Cube>> DiscoverCubesAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions)
		{
			TaskCompletionSource<IEnumerable<Cube>> result = new TaskCompletionSource<IEnumerable<Cube>>();
			if (_cubes == null)
			{
				_cubes = BuildCubes();
			}
			result.SetResult(_cubes);
			return result.Task;
		}

		/// <summary>
		/// Completes synchronously and returns the cached dimensions. Building them also builds the
		/// cubes if needed.
		/// </summary>
		public Task<IEnumerable<Dimension>> DiscoverDimensionsAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions)
		{
			TaskCompletionSource<IEnumerable<Dimension>> result = new TaskCompletionSource<IEnumerable<Dimension>>();
			if (_dimensions == null)
			{
				_dimensions = BuildDimensions();
			}
			result.SetResult(_dimensions);
			return result.Task;
		}

		/// <summary>
		/// Completes synchronously and returns the cached hierarchies. Building them also builds
		/// the dimensions and cubes if needed.
		/// </summary>
		public Task<IEnumerable<Hierarchy>> DiscoverHierarchiesAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions)
		{
			TaskCompletionSource<IEnumerable<Hierarchy>> result = new TaskCompletionSource<IEnumerable<Hierarchy>>();
			if (_hierarchies == null)
			{
				_hierarchies = BuildHierarchies();
			}
			result.SetResult(_hierarchies);
			return result.Task;
		}

		public Task<IEnumerable<Level>> DiscoverLevelsAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions)
		{
			TaskCompletionSource<IEnumerable<Level>> result = new TaskCompletionSource<IEnumerable<Level>>();
			IEnumerable<Level> levels = DiscoverLevels(properties, restrictions);
			result.SetResult(levels);
			return result.Task;
		}

		/// <summary>
		/// Applies the hierarchy restriction first and the level restriction second, so when both
		/// are given a level must match both. With no restrictions, every level is returned,
		/// including the measures level.
		/// </summary>
		private IEnumerable<Level> DiscoverLevels(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions)
		{
			if (_levels == null)
			{
				_hierarchyLevels = new Dictionary<string, IList<Level>>();
				_levels = BuildLevels();
			}

			KeyValueItem hierarchyRestriction = null;
			KeyValueItem levelRestriction = null;
			if (restrictions != null)
			{
				hierarchyRestriction = restrictions.Where((kvp) => kvp.Key == "HIERARCHY_UNIQUE_NAME").FirstOrDefault();
				levelRestriction = restrictions.Where((kvp) => kvp.Key == "LEVEL_UNIQUE_NAME").FirstOrDefault();
			}

			IEnumerable<Level> levels;
			if (hierarchyRestriction != null)
			{
				levels = _levels.Where((l) => l.HierarchyUniqueName == hierarchyRestriction.Value);
			}
			else
			{
				// Copies the list so the returned sequence is separate from the cached list.
				levels = _levels.ToList();
			}
			if (levelRestriction != null)
			{
				levels = levels.Where((l) => l.UniqueName == levelRestriction.Value);
			}

			return levels;
		}

		public Task<IEnumerable<Measure>> DiscoverMeasuresAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions)
		{
			TaskCompletionSource<IEnumerable<Measure>> result = new TaskCompletionSource<IEnumerable<Measure>>();
			if (_measures == null)
			{
				// The aggregator dictionary must exist before BuildMeasures, which fills it while
				// creating the measures.
				_measuresAggregators = new Dictionary<string, Func<IEnumerable, CellMetadata, object>>();
				_measures = BuildMeasures(_measuresAggregators);
			}
			result.SetResult(_measures);
			return result.Task;
		}

		public Task<IEnumerable<Member>> DiscoverMembersAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions)
		{
			TaskCompletionSource<IEnumerable<Member>> result = new TaskCompletionSource<IEnumerable<Member>>();
			IEnumerable<Member> members = DiscoverMembers(properties, restrictions);
			result.SetResult(members);
			return result.Task;
		}

		/// <summary>
		/// No KPIs are supported, so the result is always an empty list.
		/// </summary>
		public Task<IEnumerable<Kpi>> DiscoverKpisAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions)
		{
			TaskCompletionSource<IEnumerable<Kpi>> result = new TaskCompletionSource<IEnumerable<Kpi>>();
			result.SetResult(new List<Kpi>());
			return result.Task;
		}

		/// <summary>
		/// Builds members on demand and returns them according to the restrictions, which must not
		/// be null because Where is called on them directly. Properties are ignored. A
		/// MEMBER_UNIQUE_NAME restriction is only accepted together with LEVEL_UNIQUE_NAME, and it
		/// returns the children of that member.
		/// </summary>
		public IEnumerable<Member> DiscoverMembers(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions)
		{
			if (_levelMembers == null)
			{
				_levelMembers = new Dictionary<string, IDictionary<string, Member>>();
			}

			KeyValueItem hierarchyRestriction = restrictions.Where((kvp) => kvp.Key == "HIERARCHY_UNIQUE_NAME").FirstOrDefault();
			KeyValueItem levelRestriction = restrictions.Where((kvp) => kvp.Key == "LEVEL_UNIQUE_NAME").FirstOrDefault();
			KeyValueItem memberRestriction = restrictions.Where((kvp) => kvp.Key == "MEMBER_UNIQUE_NAME").FirstOrDefault();

			if (_levels == null)
			{
				_hierarchyLevels = new Dictionary<string, IList<Level>>();
				_levels = BuildLevels();
			}
			Level[] levelsArray = null;
			IList<Level> levels = _levels;
			if (hierarchyRestriction != null)
			{
				levels = levels.Where((l) => l.HierarchyUniqueName == hierarchyRestriction.Value).ToList();
			}
			if (levelRestriction != null)
			{
				// First throws if no level in the remaining list matches the level restriction.
				Level restrictedLevel = levels.Where((l) => l.UniqueName == levelRestriction.Value).First();
				string hierarchyName = restrictedLevel.HierarchyUniqueName;
				int levelDepth = restrictedLevel.Depth;
				int levelsDownOffset = 0;
				if (memberRestriction != null) levelsDownOffset = 1;
				// Keeps the restricted level and the levels above it in its hierarchy. With a
				// member restriction, it also keeps one level below so that children exist. For
				// example, a restricted level at depth 1 keeps depths 0 to 1, or 0 to 2 when a
				// member is restricted.
				levels = levels.Where((l) => l.HierarchyUniqueName == hierarchyName && l.Depth <= levelDepth + levelsDownOffset).ToList();
			}
			else if (memberRestriction != null)
			{
				throw new InvalidOperationException("LEVEL_UNIQUE_NAME restriction is required for MEMBER_UNIQUE_NAME restriction.");
			}
			levelsArray = new Level[levels.Count];
			for (int i = 0; i < levels.Count; i++)
			{
				levelsArray[i] = levels[i];
			}

			IEnumerable<Member> members = null;
			if (levelsArray.Length > 0)
			{
				// The first level is taken as the top of the hierarchy, because BuildLevels adds
				// each hierarchy's levels in depth order. Member creation therefore always starts
				// at the root and walks down through every selected level.
				Level level = levelsArray[0];
				Hierarchy hierarchy = _hierarchies.Where((h) => h.UniqueName == level.HierarchyUniqueName).First();
				IEnumerable<RowMetadata> rowsMetadata = TableMetadata.RowsMetadataList;

				lock (_locker)
				{
					// The "." seed builds names such as "[D].[H].[L1].&[A]" for a root member,
					// with the name part ".&[A]". A child at L2 then gets "[D].[H].[L2].&[A]&[B]".
					// Members that already exist are reused, so repeated calls keep their ids.
					CreateMembersFromMembersMetadata(levelsArray, 0, ".", null, hierarchy, rowsMetadata);
				}

				// With only a hierarchy restriction, the members of every level in that hierarchy
				// are concatenated in level order.
				if (hierarchyRestriction != null && levelRestriction == null && memberRestriction == null)
				{
					IList<Member> allLevelMembers = new List<Member>();
					for (int i = 0; i < levelsArray.Length; i++)
					{
						Level l = levelsArray[i];
						IDictionary<string, Member> levelMembers;
						_levelMembers.TryGetValue(l.UniqueName, out levelMembers);
						foreach (var m in levelMembers.Values)
						{
							allLevelMembers.Add(m);
						}
					}
					members = allLevelMembers;
				}
				else
				{
					// Otherwise the deepest kept level is used. With only a level restriction,
					// that is the restricted level itself. With a member restriction, it is the
					// level below, filtered to members whose parent is the restricted member.
					level = levelsArray[levelsArray.Length - 1];
					if (memberRestriction == null)
					{
						IDictionary<string, Member> levelMembers;
						_levelMembers.TryGetValue(level.UniqueName, out levelMembers);
						members = levelMembers.Values;
					}
					else
					{
						IDictionary<string, Member> levelMembers;
						_levelMembers.TryGetValue(level.UniqueName, out levelMembers);
						IList<Member> children = new List<Member>();
						foreach (Member m in levelMembers.Values)
						{
							if (m.ParentUniqueName == memberRestriction.Value)
							{
								children.Add(m);
							}
						}
						members = children;
					}
				}
			}
			else
			{
				members = new List<Member>();
			}

			return members;
		}

		/// <summary>
		/// Columns always become "Axis0". Rows become "Axis1", or "Axis0" when there is no columns
		/// provider. The result is computed once every axis task has finished.
		/// </summary>
		public Task<Result> EvaluateResult(IFlatDataAxisProvider columnsAxisProvider, IFlatDataAxisProvider rowsAxisProvider, IList<Measure> measures)
		{
			IList<Task> tasks = new List<Task>();
			if (columnsAxisProvider != null)
			{
				tasks.Add(columnsAxisProvider.GenerateAxis("Axis0"));
			}
			if (rowsAxisProvider != null)
			{
				string defaultAxisId = columnsAxisProvider == null ? "Axis0" : "Axis1";
				tasks.Add(rowsAxisProvider.GenerateAxis(defaultAxisId));
			}
			if (tasks.Count > 0)
			{
				// ContinueWhenAll takes an array, so the list of tasks is copied into one.
				Task[] tasksArray = new Task[tasks.Count];
				for (int i = 0; i < tasks.Count; i++)
				{
					tasksArray[i] = tasks[i];
				}
				TaskFactory taskFactory = new TaskFactory();
				return taskFactory.ContinueWhenAll<Result>(tasksArray, (t) =>
				{
					// an axis that failed fails the result
					Task.WaitAll(t);
					return EvaluateResultImpl(columnsAxisProvider, rowsAxisProvider, measures);
				});
			}
			else
			{
				// With no axis providers, the result is evaluated synchronously and holds at most
				// one grand-total cell.
				TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
				Result r = EvaluateResultImpl(null, null, measures);
				tcs.SetResult(r);
				return tcs.Task;
			}
		}
		#endregion IOlapDiscoverDataProvider implementation

		/// <summary>
		/// Recomputes which rows are excluded from the axis selection. Selected member names are
		/// grouped per axis element and per level depth, and names without metadata are ignored.
		/// The method then finds parents whose children are only partly selected and excludes those
		/// parents' rows. Finally it re-includes the rows of the selected children. For example,
		/// parent P has children A, B and C, and A and B are selected without P. P's rows get a
		/// filter source, then the source is removed from A's and B's rows, so only C's rows stay
		/// excluded.
		/// </summary>
		internal void UpdateSelection(IList<AxisElement> axisElements)
		{
			IDictionary<string, IDictionary<int, IDictionary<string, DataMemberMetadata>>> selectedMembers = new Dictionary<string, IDictionary<int, IDictionary<string, DataMemberMetadata>>>();
			foreach (AxisElement axisElement in axisElements)
			{
				if (axisElement.MemberNames.Count > 0)
				{
					for (int i = 0; i < axisElement.MemberNames.Count; i++)
					{
						string memberName = axisElement.MemberNames[i];
						DataMemberMetadata memberMetadata;
						if (_memberMetadata.TryGetValue(memberName, out memberMetadata))
						{
							IDictionary<int, IDictionary<string, DataMemberMetadata>> axisLevels;
							if (!selectedMembers.TryGetValue(axisElement.Name, out axisLevels))
							{
								axisLevels = new Dictionary<int, IDictionary<string, DataMemberMetadata>>();
								selectedMembers.Add(axisElement.Name, axisLevels);
							}
							IDictionary<string, DataMemberMetadata> levelSelectedMembers;
							if (!axisLevels.TryGetValue(memberMetadata.Member.LevelDepth, out levelSelectedMembers))
							{
								levelSelectedMembers = new Dictionary<string, DataMemberMetadata>();
								axisLevels.Add(memberMetadata.Member.LevelDepth, levelSelectedMembers);
							}
							if (!levelSelectedMembers.ContainsKey(memberName))
							{
								levelSelectedMembers.Add(memberName, memberMetadata);
							}
						}
					}
				}
			}

			// Find missing parents
			IDictionary<string, IDictionary<string, DataMemberMetadata>> missingParents = new Dictionary<string, IDictionary<string, DataMemberMetadata>>();

			foreach (string axisElementName in selectedMembers.Keys)
			{
				IDictionary<int, IDictionary<string, DataMemberMetadata>> selectedLevels = selectedMembers[axisElementName];
				// Orders the levels by depth, so index 0 holds the shallowest selected level of
				// this axis element.
				IList<IDictionary<string, DataMemberMetadata>> selectedMembersList = selectedLevels.OrderBy((kvp) => kvp.Key).Select((kvp) => kvp.Value).ToList();
				for (int levelIndex = selectedMembersList.Count - 1; levelIndex >= 0; levelIndex--)
				{
					IList<DataMemberMetadata> levelMembersList = selectedMembersList[levelIndex].Select((lm) => lm.Value).ToList();
					for (int memberIndex = 0; memberIndex < levelMembersList.Count; memberIndex++)
					{
						DataMemberMetadata memberMetadata = levelMembersList[memberIndex];
						int memberDepth = memberMetadata.Member.LevelDepth;
						if (memberDepth > 0)
						{
							IDictionary<string, DataMemberMetadata> parentLevelMembers;
							// A member counts as missing its parent when nothing is selected at
							// the level above, or when its own parent is not among the selected
							// members there.
							if (!selectedLevels.TryGetValue(memberDepth - 1, out parentLevelMembers)
							  || !parentLevelMembers.ContainsKey(memberMetadata.Member.ParentUniqueName))
							{
								IDictionary<string, DataMemberMetadata> missingMembers;
								if (!missingParents.TryGetValue(memberMetadata.Member.ParentUniqueName, out missingMembers))
								{
									missingMembers = new Dictionary<string, DataMemberMetadata>();
									missingParents.Add(memberMetadata.Member.ParentUniqueName, missingMembers);
								}
								missingMembers.Add(memberMetadata.Member.UniqueName, memberMetadata);
							}
						}
					}
				}

				// Takes a member from the shallowest selected level and steps up to its parent's
				// level if it has a parent. Every member of that level that is neither selected at
				// the shallowest level nor already recorded gets an empty child map, so all of its
				// rows are excluded.
				DataMemberMetadata sampleMember = selectedMembersList[0].First().Value;
				if (!string.IsNullOrEmpty(sampleMember.Member.ParentUniqueName))
				{
					sampleMember = _memberMetadata[sampleMember.Member.ParentUniqueName];
				}

				List<KeyValueItem> rootLevelMembersRestrictions = new List<KeyValueItem>();
				rootLevelMembersRestrictions.Add(new KeyValueItem() { Key = "LEVEL_UNIQUE_NAME", Value = sampleMember.Member.LevelUniqueName });
				// Passing only a level restriction returns exactly that level's members. It also
				// builds them under the lock if they are not built yet.
				IList<Member> rootLevelMembers = DiscoverMembers(null, rootLevelMembersRestrictions).ToList();
				for (int i = 0; i < rootLevelMembers.Count; i++)
				{
					Member member = rootLevelMembers[i];
					if (!selectedMembersList[0].ContainsKey(member.UniqueName)
					  && !missingParents.ContainsKey(member.UniqueName))
					{
						missingParents.Add(member.UniqueName, new Dictionary<string, DataMemberMetadata>());
					}
				}
			}

			// Asign excludedMembers
			foreach (string excludedParentName in _excludedMembers.Keys)
			{
				DataMemberMetadata excludedParentMetadata;
				if (_memberMetadata.TryGetValue(excludedParentName, out excludedParentMetadata))
				{
					for (int rmi = 0; rmi < excludedParentMetadata.RowsMetadata.Count; rmi++)
					{
						RowMetadata rm = excludedParentMetadata.RowsMetadata[rmi];
						if (rm.IsExcluded)
						{
							rm.RemoveFilterSource();
						}
					}
				}
			}

			_excludedMembers = missingParents;

			foreach (string excludedParentName in _excludedMembers.Keys)
			{
				DataMemberMetadata excludedParentMetadata;
				if (_memberMetadata.TryGetValue(excludedParentName, out excludedParentMetadata))
				{
					// Skips a parent when one of its ancestors is also an excluded parent.
					// Otherwise, rows already covered by that ancestor would get a second filter
					// source.
					if (!ExcludedMembersContainsParentName(excludedParentMetadata))
					{
						for (int rmi = 0; rmi < excludedParentMetadata.RowsMetadata.Count; rmi++)
						{
							excludedParentMetadata.RowsMetadata[rmi].AddFilterSource();
						}
					}
				}
			}

			// Re-includes the rows of the selected children under each excluded parent, by
			// removing the filter source from those of their rows that are still excluded.
			foreach (string excludedParentName in _excludedMembers.Keys)
			{
				DataMemberMetadata excludedParentMetadata;
				if (_memberMetadata.TryGetValue(excludedParentName, out excludedParentMetadata))
				{
					IList<DataMemberMetadata> excludedMembers = _excludedMembers[excludedParentName].Values.ToList();
					for (int i = 0; i < excludedMembers.Count; i++)
					{
						DataMemberMetadata excludedMemberMetadata = excludedMembers[i];
						for (int rmi = 0; rmi < excludedMemberMetadata.RowsMetadata.Count; rmi++)
						{
							RowMetadata rm = excludedMemberMetadata.RowsMetadata[rmi];
							if (rm.IsExcluded)
							{
								rm.RemoveFilterSource();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks up the ParentUniqueName chain and reports whether any ancestor is a key in
		/// _excludedMembers. The walk returns false when the chain ends or reaches an ancestor with
		/// no recorded metadata. For example, if both P and its child Q are keys, the check for Q
		/// returns true.
		/// </summary>
		private bool ExcludedMembersContainsParentName(DataMemberMetadata memberMetadata)
		{
			DataMemberMetadata currentMetadata = memberMetadata;
			string parentName = currentMetadata.Member.ParentUniqueName;
			while (!string.IsNullOrEmpty(parentName))
			{
				if (_excludedMembers.ContainsKey(parentName))
				{
					return true;
				}
				DataMemberMetadata parentMetadata;
				if (_memberMetadata.TryGetValue(parentName, out parentMetadata))
				{
					parentName = parentMetadata.Member.ParentUniqueName;
				}
				else
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the rows shared by the first areaItemIndex members. It starts from the member
		/// with the fewest rows, and on ties the earliest such member wins. Then it keeps only rows
		/// whose id at each other member's level equals that member's "memberId". For example, with
		/// X at 100 rows and Y at 10 rows, it starts from Y's 10 rows and filters them by X's id.
		/// If no member has metadata, it starts from all table rows.
		/// </summary>
		internal IEnumerable<RowMetadata> GetRowsMetadata(AxisMember[] membersArray, int areaItemIndex)
		{
			// Get the shortest list of RowMetadata
			IList<RowMetadata> requiredList = null;
			int membersArrayItemIndex = -1;
			for (int i = 0; i < areaItemIndex; i++)
			{
				AxisMember member = membersArray[i];
				IList<RowMetadata> memberRowsMetadata = null;
				DataMemberMetadata memberMetadata;
				if (TryGetDataMemberMetadata(member.UniqueName, out memberMetadata))
				{
					memberRowsMetadata = memberMetadata.RowsMetadata;
				}
				if (memberRowsMetadata != null)
				{
					if (requiredList == null || requiredList.Count > memberRowsMetadata.Count)
					{
						membersArrayItemIndex = i;
						requiredList = memberRowsMetadata;
					}
				}
			}
			if (requiredList == null)
			{
				requiredList = TableMetadata.RowsMetadataList.ToList();
			}
			IEnumerable<RowMetadata> result = requiredList;


			for (int i = 0; i < areaItemIndex; i++)
			{
				// The member whose rows were chosen as the start needs no filter, because its rows
				// already match it.
				if (i != membersArrayItemIndex)
				{
					AxisMember member = membersArray[i];
					string memberIdStr;
					// Members without a "memberId" property do not narrow the result. The id text
					// is parsed with int.Parse.
					if (member.Properties.TryGetValue("memberId", out memberIdStr))
					{
						string levelUniqueName = member.LevelUniqueName;
						int memberId = int.Parse(memberIdStr);
						result = result.Where(drm => drm.GetMemberId(levelUniqueName) == memberId).ToList();
					}
				}
			}
			return result;
		}

		internal bool TryGetMemberId(string uniqueName, out int memberId)
		{
			return _memberIds.TryGetValue(uniqueName, out memberId);
		}

		internal bool TryGetDataMemberMetadata(string memberUniqueName, out DataMemberMetadata memberMetadata)
		{
			return _memberMetadata.TryGetValue(memberUniqueName, out memberMetadata);
		}

		/// <summary>
		/// Copies the items into a new ArrayListCollection in enumeration order.
		/// </summary>
		private ArrayListCollection<T> ToArrayListCollection<T>(IEnumerable<T> enumerable)
		{
			ArrayListCollection<T> result = new ArrayListCollection<T>();
			foreach (T item in enumerable)
			{
				result.Add(item);
			}
			return result;
		}

		/// <summary>
		/// Fills the cells for the evaluated axes. For each cell it finds the rows at the
		/// row/column intersection and passes their data items to the current measure's aggregator.
		/// Cells are sparse: a cell is added only when an aggregator exists, at least one row
		/// matches and the aggregate is non-null.
		/// </summary>
		private Result EvaluateResultImpl(IFlatDataAxisProvider columnsAxisProvider, IFlatDataAxisProvider rowsAxisProvider, IList<Measure> measures)
		{
			Axis columnsAxis = null;
			if (columnsAxisProvider != null)
			{
				columnsAxis = columnsAxisProvider.Axis;
			}
			Axis rowsAxis = null;
			if (rowsAxisProvider != null)
			{
				rowsAxis = rowsAxisProvider.Axis;
			}

			object[] measureListInfo = GetMeasureListInfo(columnsAxis, rowsAxis, measures);
			string measureAxis = (string)measureListInfo[0];
			int measureDepth = (int)measureListInfo[1];

			string targetTupleMember = null;
			int measureIndex = -1;
			Func<IEnumerable, CellMetadata, object> aggregatorFunction = null;


			Dictionary<string, int> measureIndices = new Dictionary<string, int>();
			ArrayList measuresList = new ArrayList();
			ArrayList rowTuples = new ArrayList();
			ArrayList columnTuples = new ArrayList();

			for (int i = 0; i < measures.Count; i++)
			{
				measureIndices.Add(measures[i].UniqueName, i);
				measuresList.Add(measures[i]);
			}

			// When measures were requested but neither axis carries the measures hierarchy, the
			// first measure is used for every cell.
			if (measureAxis == "none" && measures.Count > 0)
			{
				targetTupleMember = measures[0].UniqueName;
				measureIndex = measureIndices[targetTupleMember];
				aggregatorFunction = _measuresAggregators[targetTupleMember];
			}

			// With no axes at all, a single cell at ordinal 0 aggregates every non-excluded row.
			// Its FmtValue is plain ToString, without the measure format.
			if (columnsAxis == null && rowsAxis == null)
			{
				IList<Cell> cells = new List<Cell>();
				if (aggregatorFunction != null)
				{
					IEnumerable<RowMetadata> filteredRowsMetadata = TableMetadata.RowsMetadataList.Where((rm) => !rm.IsExcluded);
					ArrayList items = new ArrayList();
					foreach (object item in filteredRowsMetadata.Select((drm) => drm.DataItem))
					{
						items.Add(item);
					}
					if (items.Count > 0)
					{

						CellMetadata cellMetadata = new CellMetadata(0, 0, 0, measureIndex, rowTuples, columnTuples, measuresList);
						object value = aggregatorFunction.Invoke(items, cellMetadata);
						if (value != null)
						{
							Cell cell = new Cell();
							cell.CellOrdinal = 0;
							cell.Properties.Add("Value", value);
							cell.Properties.Add("FmtValue", value.ToString());
							cells.Add(cell);
						}
					}
				}
				return CreateResult(null, null, cells);
			}

			if (rowsAxis != null)
			{
				IList<Tuple> tuples = rowsAxis.Tuples;
				for (int i = 0; i < tuples.Count; i++)
				{
					rowTuples.Add(tuples[i]);
				}
			}

			if (columnsAxis != null)
			{
				IList<Tuple> tuples = columnsAxis.Tuples;
				for (int i = 0; i < tuples.Count; i++)
				{
					columnTuples.Add(tuples[i]);
				}
			}

			// A missing axis counts as one position, so the nested loops still run once along it.
			int cols = 1;
			if (columnsAxis != null)
			{
				cols = columnsAxis.Tuples.Count;
			}
			int rows = 1;
			if (rowsAxis != null)
			{
				rows = rowsAxis.Tuples.Count;
			}
			IList<Cell> allCells = new List<Cell>();

			for (int r = 0; r < rows; r++)
			{
				IList<RowMetadata> rowIntersectionMetadata = null;
				Tuple currentRowTuple = null;
				if (rowsAxis != null)
				{
					currentRowTuple = rowsAxis.Tuples[r];
					rowIntersectionMetadata = rowsAxisProvider.GetTupleRowsMetadata(currentRowTuple);
					if (measureAxis == "rows")
					{
						targetTupleMember = currentRowTuple.Members[measureDepth].UniqueName;
						measureIndex = measureIndices[targetTupleMember];
						aggregatorFunction = _measuresAggregators[targetTupleMember];
					}
				}

				for (int c = 0; c < cols; c++)
				{
					IList<RowMetadata> rowMetadataList = rowIntersectionMetadata;
					IList<RowMetadata> columnIntersectionMetadata = null;
					Tuple currentColumnTuple = null;
					if (columnsAxis != null)
					{
						currentColumnTuple = columnsAxis.Tuples[c];
						columnIntersectionMetadata = columnsAxisProvider.GetTupleRowsMetadata(currentColumnTuple);
						if (measureAxis == "columns")
						{
							targetTupleMember = currentColumnTuple.Members[measureDepth].UniqueName;
							measureIndex = measureIndices[targetTupleMember];
							aggregatorFunction = _measuresAggregators[targetTupleMember];
						}
					}

					if (rowMetadataList != null)
					{
						if (columnIntersectionMetadata != null)
						{
							int skipIndex = measureDepth;
							if ((measureAxis == "columns" && columnIntersectionMetadata.Count < rowIntersectionMetadata.Count)
							  || (measureAxis == "rows" && columnIntersectionMetadata.Count >= rowIntersectionMetadata.Count)
							  || measureAxis == "none")
							{
								skipIndex = -1;
							}
							// Narrows the row-side and column-side rows to those matching both
							// tuples' member ids.
							rowMetadataList = GetIntersectionMetadata(rowMetadataList, columnIntersectionMetadata, currentRowTuple, currentColumnTuple, skipIndex);
						}
					}
					else
					{
						// With no rows axis, the column tuple's rows are used as they are.
						rowMetadataList = columnIntersectionMetadata;
					}

					if (aggregatorFunction != null)
					{
						// Ordinals run row-major. For example, with 3 columns, row 2 and column 1
						// give ordinal 2*3+1 = 7.
						int cellOrdinal = r * cols + c;
						CellMetadata cellMetadata = new CellMetadata(r, c, cellOrdinal, measureIndex, rowTuples, columnTuples, measuresList);
						ArrayList rowList = new ArrayList();
						foreach (object item in rowMetadataList.Select((drm) => drm.DataItem))
						{
							rowList.Add(item);
						}
						if (rowList.Count > 0)
						{
							object value = aggregatorFunction.Invoke(rowList, cellMetadata);
							if (value != null)
							{
								Cell cell = new Cell();
								cell.CellOrdinal = cellOrdinal;
								cell.Properties.Add("Value", value);
								string fmtValue = null;
								// Applies the measure's DefaultFormatString through
								// Utils.FormatNumericValue when the index is in range and a format
								// exists. Otherwise it falls back to value.ToString().
								if (measureIndex > -1 && measureIndex < measuresList.Count)
								{
									Measure measure = measuresList[measureIndex] as Measure;
									string format = measure != null ? measure.DefaultFormatString : null;
									if (format != null)
									{
										fmtValue = Utils.FormatNumericValue(format, value);
									}
								}
								if (fmtValue == null)
								{
									fmtValue = value.ToString();
								}
								cell.Properties.Add("FmtValue", fmtValue);
								allCells.Add(cell);
							}
						}
					}
				}
			}

			return CreateResult(columnsAxis, rowsAxis, allCells);
		}

		/// <summary>
		/// Adds the columns axis before the rows axis, which matches the "Axis0"/"Axis1" ids
		/// assigned in EvaluateResult. The result is empty only when there are no axes and no
		/// cells.
		/// </summary>
		private Result CreateResult(Axis columnsAxis, Axis rowsAxis, IList<Cell> cells)
		{
			Result result = new Result()
			{
				Axes = new List<Axis>()
			};
			if (columnsAxis != null)
			{
				result.Axes.Add(columnsAxis);
			}
			if (rowsAxis != null)
			{
				result.Axes.Add(rowsAxis);
			}
			result.Cells = cells;
			result.IsEmpty = rowsAxis == null && columnsAxis == null && cells.Count == 0;
			return result;
		}

		/// <summary>
		/// Starts from the shorter of the two row lists and filters it by the member ids of the
		/// other side's tuple. When the column list is shorter, the tuple used for filtering
		/// becomes the row tuple, and the other way round.
		/// </summary>
		private IList<RowMetadata> GetIntersectionMetadata(IList<RowMetadata> primaryList, IList<RowMetadata> secondaryList, Tuple primaryTuple, Tuple secondaryTuple, int skipIndex)
		{
			if (secondaryList.Count < primaryList.Count)
			{
				primaryList = secondaryList;
				secondaryTuple = primaryTuple;
			}
			for (int i = 0; i < secondaryTuple.Members.Count; i++)
			{
				AxisMember axisMember = secondaryTuple.Members[i];
				string memberIdStr;
				if (axisMember.Properties.TryGetValue("memberId", out memberIdStr))
				{
					// int.Parse throws if a "memberId" property is not an integer string.
					int memberId = int.Parse(memberIdStr);
					primaryList = primaryList.Where((rm) => rm.GetMemberId(axisMember.LevelUniqueName) == memberId).ToList();
				}
			}
			return primaryList;
		}

		/// <summary>
		/// Finds which axis carries the measures hierarchy by looking only at the first tuple of
		/// each axis. Columns are checked first, so they win if both axes carry it. The result is {
		/// "columns" | "rows" | "none", position in the tuple }, with position -1 for "none".
		/// </summary>
		private object[] GetMeasureListInfo(Axis columnsAxis, Axis rowsAxis, IList<Measure> measures)
		{
			string measuresHierarchyName = EnsureNamePattern(SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name);
			string measureAxis = "none";
			int depth = -1;
			if (measures.Count > 0)
			{
				if (columnsAxis != null && columnsAxis.Tuples.Count > 0)
				{
					Tuple tuple = columnsAxis.Tuples[0];
					for (int i = 0; i < tuple.Members.Count; i++)
					{
						if (tuple.Members[i].HierarchyUniqueName == measuresHierarchyName)
						{
							measureAxis = "columns";
							depth = i;
							break;
						}
					}
				}
				if (measureAxis == "none" && rowsAxis != null && rowsAxis.Tuples.Count > 0)
				{
					Tuple tuple = rowsAxis.Tuples[0];
					for (int i = 0; i < tuple.Members.Count; i++)
					{
						if (tuple.Members[i].HierarchyUniqueName == measuresHierarchyName)
						{
							measureAxis = "rows";
							depth = i;
							break;
						}
					}
				}
			}
			return new object[] { measureAxis, depth };
		}

		/// <summary>
		/// Groups the rows by the level's member provider, keeping groups in first-appearance
		/// order. It creates one member per new caption, assigns the member its id and stamps that
		/// id on the group's rows. It then recurses into the group's rows for the next level in the
		/// array. Rows whose caption is null get no member at this level and are not passed deeper.
		/// </summary>
		private void CreateMembersFromMembersMetadata(Level[] levels, int currentLevelIndex, string parentNamePart, Member parentMember, Hierarchy parentHierarchy, IEnumerable<RowMetadata> metadataItems)
		{
			Level level = levels[currentLevelIndex];
			Func<object, string> memberProvider = _levelMemberProviders[level.UniqueName];
			// The level below is looked up in all built levels, independent of the array passed
			// in. A member is therefore marked as having children even when the deeper level is
			// not being built in this call.
			Level childrenLevel = _levels.Where((l) => l.HierarchyUniqueName == parentHierarchy.UniqueName && l.Depth == level.Depth + 1).FirstOrDefault();

			string parentName = null;
			if (parentMember != null)
			{
				parentName = parentMember.UniqueName;
			}

			IDictionary<string, Member> levelMembers;
			if (!_levelMembers.TryGetValue(level.UniqueName, out levelMembers))
			{
				levelMembers = new Dictionary<string, Member>();
				_levelMembers.Add(level.UniqueName, levelMembers);
			}

			IList<KeyListPair<RowMetadata>> membersGroups = new List<KeyListPair<RowMetadata>>();
			IDictionary<string, IList<RowMetadata>> membersGroupsMap = new Dictionary<string, IList<RowMetadata>>();
			foreach (RowMetadata item in metadataItems)
			{
				string groupPart = memberProvider(item.DataItem);
				if (groupPart != null)
				{
					IList<RowMetadata> groupList;
					if (!membersGroupsMap.TryGetValue(groupPart, out groupList))
					{
						groupList = new List<RowMetadata>();
						membersGroupsMap.Add(groupPart, groupList);
						membersGroups.Add(new KeyListPair<RowMetadata>(groupPart, groupList));
					}
					groupList.Add(item);
				}
			}

			for (int i = 0; i < membersGroups.Count; i++)
			{
				string groupPart = membersGroups[i].Key;
				IList<RowMetadata> groupList = membersGroups[i].List;

				// The group's bracketed caption is appended to the parent's name part. For
				// example, ".&[A]" plus caption B gives ".&[A]&[B]", and the level unique name is
				// prefixed to form the member unique name.
				string memberNamePart = parentNamePart + "&" + EnsureNamePattern(groupPart);
				string memberName = level.UniqueName + memberNamePart;
				Member member;
				if (!levelMembers.TryGetValue(memberName, out member))
				{
					// Create member
					member = new Member();
					member.Caption = groupPart;
					member.DimensionUniqueName = level.DimensionUniqueName;
					member.HierarchyUniqueName = level.HierarchyUniqueName;
					member.LevelDepth = level.Depth;
					member.LevelUniqueName = level.UniqueName;
					member.Name = groupPart;
					member.ParentLevel = level.Depth - 1;
					member.ParentUniqueName = parentName;
					member.UniqueName = memberName;
					if (childrenLevel != null)
					{
						// A placeholder that only signals that children exist. The parent's final
						// count is set at the end of its own call.
						member.ChildrenCardinality = 1;
					}
					if (parentMember != null)
					{
						parentMember.ChildrenCardinality = parentMember.ChildrenCardinality + 1;
					}
					levelMembers.Add(memberName, member);

					int memberId = _memberIds.Count;
					_memberIds.Add(member.UniqueName, memberId);
					// The last argument is the level's member count after adding, so the first
					// member of a level gets 1.
					DataMemberMetadata memberMetadata = new DataMemberMetadata(member, memberNamePart, memberId, levelMembers.Count);
					_memberMetadata.Add(member.UniqueName, memberMetadata);
					_selectedMemberMetadata.Add(member.UniqueName, memberMetadata);

					// Rows are stamped only when the member is created. A repeat call reuses the
					// member and its stamped rows.
					for (int j = 0; j < groupList.Count; j++)
					{
						RowMetadata rowMetadata = groupList[j];
						rowMetadata.AddMemberValue(level.UniqueName, memberId);
						memberMetadata.AddDataRow(rowMetadata);
					}
				}

				if (currentLevelIndex + 1 < levels.Length)
				{
					CreateMembersFromMembersMetadata(levels, currentLevelIndex + 1, memberNamePart, member, parentHierarchy, groupList);
				}
			}

			// Overwrites the incremental counts with the number of distinct non-null captions
			// found under this parent.
			if (parentMember != null)
			{
				parentMember.ChildrenCardinality = membersGroups.Count;
			}
		}

		/// <summary>
		/// Adds a missing bracket on either side. For example, "Sales" becomes "[Sales]", "[Sales"
		/// also becomes "[Sales]", and an empty string is returned unchanged.
		/// </summary>
		private string EnsureNamePattern(string name)
		{
			if (name.Length == 0)
				return name;

			if (name.Substring(0, 1) != "[")
			{
				name = "[" + name;
			}
			if (name.Substring(name.Length - 1, 1) != "]")
			{
				name = name + "]";
			}
			return name;
		}

		/// <summary>
		/// Produces at most one cube, and an empty list when there is no cube metadata.
		/// </summary>
		private IList<Cube> BuildCubes()
		{
			IList<Cube> cubes = new List<Cube>();
			if (SourceMetadata == null || SourceMetadata.CubeMetadata == null)
			{
				return cubes;
			}

			Cube c = new Cube();
			c.Caption = SourceMetadata.CubeMetadata.Caption;
			c.Name = SourceMetadata.CubeMetadata.Name;
			c.Description = SourceMetadata.CubeMetadata.Description;
			cubes.Add(c);
			return cubes;
		}

		/// <summary>
		/// Builds unique names from the measures dimension name and the measure name. For example,
		/// "Measures" and "Sales" give "[Measures].[Sales]". Aggregators are stored by indexer, so
		/// a repeated measure name replaces the earlier aggregator.
		/// </summary>
		private IList<Measure> BuildMeasures(IDictionary<string, Func<IEnumerable, CellMetadata, object>> measuresAggregators)
		{
			IList<Measure> measures = new List<Measure>();
			if (SourceMetadata == null || SourceMetadata.CubeMetadata == null || SourceMetadata.CubeMetadata.MeasuresDimensionMetadata == null || SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.MeasuresMetadata == null)
			{
				return measures;
			}

			string measuresHierarchyName = SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name;
			foreach (MeasureMetadata mm in SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.MeasuresMetadata)
			{
				Measure measure = new Measure();
				measure.Caption = mm.MeasureCaption;
				measure.DefaultFormatString = mm.DisplayFormat;
				measure.MeasureDisplayFolder = mm.DisplayFolder;
				measure.Name = mm.MeasureName;
				measure.UniqueName = EnsureNamePattern(measuresHierarchyName) + "." + EnsureNamePattern(mm.MeasureName);
				measures.Add(measure);
				measuresAggregators[measure.UniqueName] = mm.Aggregator;
			}
			return measures;
		}

		/// <summary>
		/// The measures dimension always comes first, followed by the custom dimensions in source
		/// order. The metadata list is recorded only when custom dimensions exist.
		/// </summary>
		private IList<Dimension> BuildDimensions()
		{
			if (_cubes == null)
			{
				_cubes = BuildCubes();
			}

			IList<Dimension> dimensions = new List<Dimension>();
			if (SourceMetadata == null || SourceMetadata.CubeMetadata == null)
			{
				return dimensions;
			}

			// Measures Dimension
			Dimension measuresDimension = new Dimension();
			measuresDimension.DimensionType = DimensionType.Measure;
			measuresDimension.Caption = SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Caption;
			measuresDimension.UniqueName = EnsureNamePattern(SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name);
			dimensions.Add(measuresDimension);

			if (SourceMetadata.CubeMetadata.DimensionsMetadata == null)
			{
				return dimensions;
			}

			// Custom Dimensions
			_dimensionsMetadata = new List<DimensionMetadata>();
			foreach (DimensionMetadata dm in SourceMetadata.CubeMetadata.DimensionsMetadata)
			{
				_dimensionsMetadata.Add(dm);
				Dimension d = new Dimension();
				d.Caption = dm.Caption;
				d.DefaultHierarchy = dm.DefaultHierarchy;
				d.UniqueName = EnsureNamePattern(dm.Name);
				d.Name = dm.Name;
				d.Description = dm.Description;
				dimensions.Add(d);
			}

			return dimensions;
		}

		/// <summary>
		/// The measures hierarchy comes first and shares its unique name with the measures
		/// dimension. Custom hierarchies follow per dimension, named like "[D].[H]". BuildLevels
		/// relies on this order, because it indexes _hierarchies by position.
		/// </summary>
		private IList<Hierarchy> BuildHierarchies()
		{
			if (_dimensions == null)
			{
				_dimensions = BuildDimensions();
			}

			IList<Hierarchy> hierarchies = new List<Hierarchy>();
			if (SourceMetadata == null || SourceMetadata.CubeMetadata == null)
			{
				return hierarchies;
			}

			// Measures Hierarchy
			Hierarchy measuresHierarchy = new Hierarchy();
			measuresHierarchy.UniqueName = EnsureNamePattern(SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name);
			measuresHierarchy.DimensionUniqueName = EnsureNamePattern(SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name);
			hierarchies.Add(measuresHierarchy);

			if (SourceMetadata.CubeMetadata.DimensionsMetadata == null)
			{
				return hierarchies;
			}

			// Custom Dimensions
			_dimensionHierarchies = new Dictionary<string, IList<HierarchyMetadata>>();
			for (int i = 0; i < _dimensionsMetadata.Count; i++)
			{
				DimensionMetadata dm = _dimensionsMetadata[i];
				if (dm.HierarchiesMetadata != null)
				{
					IList<HierarchyMetadata> dimensionHierarchies;
					if (!_dimensionHierarchies.TryGetValue(dm.Name, out dimensionHierarchies))
					{
						dimensionHierarchies = new List<HierarchyMetadata>();
						_dimensionHierarchies.Add(dm.Name, dimensionHierarchies);
					}
					foreach (HierarchyMetadata hm in dm.HierarchiesMetadata)
					{
						dimensionHierarchies.Add(hm);
						Hierarchy h = new Hierarchy();
						h.Caption = hm.Caption;
						h.Description = hm.Description;
						h.DimensionUniqueName = EnsureNamePattern(dm.Name);
						h.HierarchyDisplayFolder = hm.DisplayFolder;
						h.Name = hm.Name;
						h.UniqueName = h.DimensionUniqueName + "." + EnsureNamePattern(h.Name);
						h.SortKeyCallback = hm.SortKeyCallback;
						hierarchies.Add(h);
					}
				}
			}

			return hierarchies;
		}

		/// <summary>
		/// Adds the measures level at depth -1, named "[Measures].[MeasuresLevel]" for the default
		/// name. It then creates one level per level metadata entry, with depth equal to its
		/// position and unique name "[D].[H].[L]". Each level's member provider is registered under
		/// that unique name.
		/// </summary>
		private IList<Level> BuildLevels()
		{
			if (_hierarchies == null)
			{
				_hierarchies = BuildHierarchies();
			}

			// Providers are reset on each build, so only the levels from the latest build have
			// delegates.
			_levelMemberProviders = new Dictionary<string, Func<object, string>>();
			IList<Level> levels = new List<Level>();
			if (SourceMetadata == null || SourceMetadata.CubeMetadata == null)
			{
				return levels;
			}

			// Measures Level
			Level measuresLevel = new Level();
			measuresLevel.HierarchyUniqueName = EnsureNamePattern(SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name);
			measuresLevel.UniqueName = measuresLevel.HierarchyUniqueName + ".[MeasuresLevel]";
			measuresLevel.Depth = -1;
			levels.Add(measuresLevel);

			if (SourceMetadata.CubeMetadata.DimensionsMetadata == null)
			{
				return levels;
			}

			// Same count and order as _hierarchies
			// Measures Hierarchy
			HierarchyMetadata measuresHierarchyMetadata = new HierarchyMetadata();
			measuresHierarchyMetadata.Name = SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Name;
			measuresHierarchyMetadata.Caption = SourceMetadata.CubeMetadata.MeasuresDimensionMetadata.Caption;
			IList<HierarchyMetadata> hierarchiesMetadata = new List<HierarchyMetadata>();
			hierarchiesMetadata.Add(measuresHierarchyMetadata);

			// Custom Hierarchies
			for (int i = 0; i < _dimensionsMetadata.Count; i++)
			{
				DimensionMetadata dm = _dimensionsMetadata[i];
				IList<HierarchyMetadata> dimensionHierarchies;
				if (_dimensionHierarchies.TryGetValue(dm.Name, out dimensionHierarchies))
				{
					for (int hierarchyIndex = 0; hierarchyIndex < dimensionHierarchies.Count; hierarchyIndex++)
					{
						hierarchiesMetadata.Add(dimensionHierarchies[hierarchyIndex]);
					}
				}
			}

			// Levels
			for (int hi = 0; hi < hierarchiesMetadata.Count; hi++)
			{
				HierarchyMetadata hm = hierarchiesMetadata[hi];
				if (hm.LevelsMetadata != null)
				{
					// Relies on hierarchiesMetadata holding the measures entry followed by each
					// dimension's hierarchies, which is the same sequence BuildHierarchies
					// produced.
					Hierarchy h = _hierarchies[hi];

					for (int li = 0; li < hm.LevelsMetadata.Count; li++)
					{
						LevelMetadata lm = hm.LevelsMetadata[li];
						Level l = new Level();
						l.Caption = lm.Caption;
						l.Depth = li;
						l.DimensionUniqueName = h.DimensionUniqueName;
						l.HierarchyUniqueName = h.UniqueName;
						l.Name = lm.Name;
						l.UniqueName = h.UniqueName + "." + EnsureNamePattern(l.Name);
						levels.Add(l);

						IList<Level> hierarchyLevels;
						if (!_hierarchyLevels.TryGetValue(h.UniqueName, out hierarchyLevels))
						{
							hierarchyLevels = new List<Level>();
							_hierarchyLevels.Add(h.UniqueName, hierarchyLevels);
						}
						hierarchyLevels.Add(l);

						_levelMemberProviders[l.UniqueName] = lm.MemberProvider;
					}
				}
			}

			return levels;
		}

		/// <summary>
		/// The kind of number that IsNumericType reports, with None for non-numeric types.
		/// </summary>
		internal enum NumericType
		{
			None,
			Integral,
			Decimal,
			Enumeration
		}

		internal class Utils
		{
			internal static bool IsNumericType(Type type)
			{
				Type underlyingType;
				NumericType numericType;
				return IsNumericType(type, out underlyingType, out numericType);
			}

			internal static bool IsNumericType(Type type, out Type underlyingType)
			{
				NumericType numericType;
				return IsNumericType(type, out underlyingType, out numericType);
			}

			/// <summary>
			/// Classifies a type by its TypeCode. Enums report their base type's code, so an
			/// int-based enum is classed as Enumeration. Nullable&lt;T&gt; is unwrapped
			/// recursively, and underlyingType becomes T; for example, int? gives true, int and
			/// Integral. Char, Boolean, strings and other objects give false.
			/// </summary>
			internal static bool IsNumericType(Type type, out Type underlyingType, out NumericType numericType)
			{
				numericType = NumericType.None;
				underlyingType = type;
				if (type == null)
				{
					return false;
				}

				switch (Type.GetTypeCode(type))
				{
					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:
						numericType = type.IsEnum ? NumericType.Enumeration : NumericType.Integral;
						return true;

					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
						numericType = NumericType.Decimal;
						return true;

					case TypeCode.Object:
						if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
						{
							return IsNumericType(Nullable.GetUnderlyingType(type),
								out underlyingType, out numericType);
						}

						return false;

					default:
						return false;
				}
			}

			/// <summary>
			/// Formats numeric values with the given format and the current culture. Null or DBNull
			/// gives an empty string. A non-numeric value, or a null or empty format, gives plain
			/// ToString.
			/// </summary>
			internal static string FormatNumericValue(string format, object value)
			{
				if (value == null || value == DBNull.Value)
				{
					return string.Empty;
				}

				Type type = value.GetType();
				Type underlyingType = type;
				if (!IsNumericType(type, out underlyingType)
					|| string.IsNullOrEmpty(format))
				{
					return value.ToString();
				}

				string formattedValue = null;
				// Switches on the underlying type, so a boxed nullable value is unboxed as its
				// plain numeric type.
				switch (Type.GetTypeCode(underlyingType))
				{
					case TypeCode.Byte:
						formattedValue = ((Byte)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;

					case TypeCode.SByte:
						formattedValue = ((SByte)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;

					case TypeCode.Int16:
						formattedValue = ((Int16)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;

					case TypeCode.Int32:
						formattedValue = ((Int32)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;

					case TypeCode.Int64:
						formattedValue = ((Int64)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;

					case TypeCode.UInt16:
						formattedValue = ((UInt16)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;

					case TypeCode.UInt32:
						formattedValue = ((UInt32)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;

					case TypeCode.UInt64:
						formattedValue = ((UInt64)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;

					case TypeCode.Single:
						formattedValue = ((Single)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;

					case TypeCode.Double:
						formattedValue = ((Double)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;

					case TypeCode.Decimal:
						formattedValue = ((Decimal)value).ToString(format, NumberFormatInfo.CurrentInfo);
						break;
				}

				// Covers type codes that no case handled by falling back to ToString.
				if (formattedValue == null)
				{
					formattedValue = value.ToString();
				}
				return formattedValue;
			}
		}
	}
}
