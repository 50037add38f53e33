%%CustomCodeBlock%%

namespace %%AppExeName%%.Logic
{
    %%ClassDescription%%
    public %%ClassSealedSpec%% class T%%ClassName%% : %%ClassBaseClassName%%
    {
        public const string cTable = "%%ClassTableName%%";
[if (%%ClassIsTable%%)]
        // Stored in its own table.
[else]
        // Stored in the table of its base class.
[endif]
        // Primary key
        %%@foreach:attrpk:@processfile(#parts\attr.p.txt)%%
        // Foreign keys
        %%@foreach:attrfk:@processfile(#parts\attr.p.txt)%%
        // Data
        %%@foreach:attrdata:@processfile(#parts\attr.p.txt)%%

        %%@foreach:methods:@processfile(#parts\method.p.txt)%%

        %%CustomCodeBlock%%
    }
}
