using System.Collections.Generic;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// Caches the levels of a cube and the members of the levels already loaded.
    /// </summary>
    internal class CubeMetaItemsCache
    {
        private IDictionary<string, IList<Member>> _levelMembers = new Dictionary<string, IList<Member>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeMetaItemsCache"/> class.
        /// </summary>
        public CubeMetaItemsCache()
        {
            this.LevelItems = new List<Level>();
        }

        /// <summary>
        /// Gets the levels of the cube.
        /// </summary>
        public IList<Level> LevelItems { get; private set; }

        /// <summary>
        /// Adds a member to the members of its level.
        /// </summary>
        public void AddMember(Member member)
        {
            IList<Member> members;
            if (!_levelMembers.TryGetValue(member.LevelUniqueName, out members))
            {
                members = new List<Member>();
                _levelMembers.Add(member.LevelUniqueName, members);
            }
            members.Add(member);
        }

        /// <summary>
        /// Returns whether members of the level were added.
        /// </summary>
        public bool IsLevelLoaded(string levelUniqueName)
        {
            return _levelMembers.ContainsKey(levelUniqueName);
        }

        /// <summary>
        /// Gets the members of a level.
        /// </summary>
        public bool TryGetMembersForLevel(string levelUniqueName, ref IList<Member> members)
        {
            return _levelMembers.TryGetValue(levelUniqueName, out members);
        }
    }
}
