namespace %%AppExeName%%.Logic
{
    /// Relation %%RelationKind%%: %%FromClassName%% -> %%ToClassName%%
    public sealed class T%%ToClassName%%_%%FromClassName%%
    {
        /// <summary>
        /// Consts are built into their callers, so a change needs those rebuilt too.
        /// </summary>
        public const bool cRecursive = %%RelIsRecursive%%;
        public const string cParentCfg = "%%RelGetTbaxRelationalConfig%%";

        %%CustomCodeBlock%%
    }
}
