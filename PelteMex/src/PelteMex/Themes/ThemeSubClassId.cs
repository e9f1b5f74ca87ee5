namespace PelteMex.Themes
{
    /// <summary>
    /// Names a subclass within a theme class: its group, the subgroup within the group and the
    /// subclass within the subgroup.
    /// </summary>
    public struct ThemeSubClassId
    {
        public ThemeSubClassGroup Group;
        public int SubGroupId;
        public int SubClassId;

        public ThemeSubClassId(ThemeSubClassGroup group, int subGroupId = 0, int subClassId = 0)
        {
            Group = group;
            SubGroupId = subGroupId;
            SubClassId = subClassId;
        }

        public override string ToString()
        {
            return Group + ":" + SubGroupId + ":" + SubClassId;
        }
    }
}
