using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Olap.Core.Data;
using System.Threading.Tasks;
using Tuple = Infragistics.Olap.Core.Data.Tuple;

namespace Infragistics.Olap.Core
{
	/// <summary>
	/// FlatDataPartialAxisProvider
	/// </summary>
	internal class FlatDataPartialAxisProvider : IFlatDataAxisProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FlatDataPartialAxisProvider"/> class.
		/// </summary>
		/// <param name="dataProvider">The data provider.</param>
		/// <param name="axisElements">The axis elements.</param>
		/// <param name="axisMember">The axis member.</param>
		/// <param name="cubeCache">The cube cache.</param>

		public FlatDataPartialAxisProvider(IFlatDataProvider dataProvider, IList<ICoreOlapElement> axisElements, AxisMember axisMember, CubeMetaItemsCache cubeCache)
		{
			// The cast means only a FlatDataProvider can be passed here; any other
			// IFlatDataProvider throws InvalidCastException during construction.
			this.DataProvider = (FlatDataProvider)dataProvider;
			this._providerHelper = new FlatDataAxisProviderHelper( dataProvider, axisElements.Count, cubeCache);
			this._axisMember = axisMember;
			_axisElements = axisElements;
		}

		/// <summary>
		/// Gets the data provider.
		/// </summary>
		/// <value>The data provider.</value>
		public FlatDataProvider DataProvider { get; private set; }

		/// <summary>
		/// Gets the axis.
		/// </summary>
		/// <value>The axis.</value>
		public Axis Axis { get; private set; }

		/// <summary>
		/// Gets the tuple rows metadata.
		/// </summary>
		/// <param name="tuple">The tuple.</param>
		/// <returns>IList&lt;RowMetadata&gt;.</returns>
		public IList<RowMetadata> GetTupleRowsMetadata(Tuple tuple)
		{
			return this._providerHelper.GetTupleRowsMetadata(tuple);
		}

		/// <summary>
		/// Gets the positions metadata.
		/// </summary>
		/// <returns>IList&lt;IPosition&lt;System.String, Object&gt;&gt;.</returns>
		public IList<IPosition<string, object>> GetPositionsMetadata()
		{
			return this._providerHelper.Positions;
		}


		private FlatDataAxisProviderHelper _providerHelper;
		private IList<ICoreOlapElement> _axisElements;
		private AxisMember _axisMember;

		#region IFlatDataAxisProvider Members


		/// <summary>
		/// Generates the axis asynchronously. The axis is passed to you in the returned task.
		/// </summary>
		/// <param name="axisName">Name of the axis.</param>
		/// <returns>Task&lt;Axis&gt;.</returns>
		public Task<Axis> GenerateAxis(string axisName)
		{
			var tcs = new TaskCompletionSource<Axis>();
			// The axis is built only once. Later calls return the cached instance and ignore
			// axisName.
			if (this.Axis != null)
			{
				tcs.SetResult(this.Axis);
				return tcs.Task;
			}

			// Members before the expanded member (toIndex) are cloned into the prototype. The
			// remaining slots stay null for FillAxis to fill.
			var tuplePrototype = new AxisMember[this._axisMember.Position.ItemsCount];

			IList<Tuple> tuples = new List<Tuple>();

			int toIndex = this._axisMember.Position.IndexOf(this._axisMember);
			Tuple tuple = (Tuple)this._axisMember.Position;

			IList<KeyValuePair<string, int>> hierarchies = new List<KeyValuePair<string, int>>();
			// Levels requested are the expanded member's hierarchy one level deeper (its children)
			// and every later hierarchy at its current depth. Earlier hierarchies and measure
			// lists add nothing. For example, expanding a depth-1 member at index 0 requests
			// (hierarchy 0, depth 2) and (hierarchy 1, its own depth).
			for (int i = 0; i < this._axisMember.Position.ItemsCount; i++)
			{
				if (i < toIndex)
				{
					tuplePrototype[i] = tuple.Members[i].Clone();
				}
				else if (i == toIndex)
				{
					if (!(_axisElements[i] is MeasureList))
					{
						var am = tuple.Members[i];
						hierarchies.Add(new KeyValuePair<string, int>(am.HierarchyUniqueName, am.Depth + 1));
					}
				}
				else
				{
					if (!(_axisElements[i] is MeasureList))
					{
						var am = tuple.Members[i];
						hierarchies.Add(new KeyValuePair<string, int>(am.HierarchyUniqueName, am.Depth));
					}
				}
			}

			var membersTask = this._providerHelper.GetLevelMembers(hierarchies);
			// A fault in the members task surfaces through t.Result inside the try. It then
			// reaches the returned task through SetException.
			membersTask.ContinueWith(
					t =>
					{
						try
						{
							// Rows are narrowed by the members up to and including the expanded
							// one, which is why the index passed is toIndex + 1.
							var rowsMetadata = this.DataProvider.GetRowsMetadata(tuple.Members.ToArray(), toIndex + 1).ToList();
							this._providerHelper.FillAxis(_axisElements,
													toIndex, tuplePrototype, t.Result, rowsMetadata, this._axisMember.UniqueName, tuples);
							// Axis is assigned before the task completes, so callers that read
							// Axis after awaiting see it.
							this.Axis = new Axis(tuples, tuple.ItemsCount)
							{
								Name = axisName
							};

							tcs.SetResult( this.Axis);
						}
						catch (Exception e)
						{
							tcs.SetException(e);
						}

						return;
					}
				);
			return tcs.Task;
		}

		#endregion
	}
}
