namespace %%AppExeName%%.Logic
{
    /// <summary>
    /// Work area %%OpWName%% (%%IdOpW%%): %%OpWClassesComment%%
    /// </summary>
    public sealed class OpW_%%OpwName4Code%%_%%IdOpWCodeName%%
    {
        %%OpWClassesDef%%

        public void init(TbaxOpW opW)
        {
            %%OpWClassesAssignation%%
        }

        %%CustomCodeBlock%%
    }
}
