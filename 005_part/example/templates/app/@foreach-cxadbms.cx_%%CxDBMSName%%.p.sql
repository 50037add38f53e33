-- Connection %%CxDBMSName%% (%%CxDBMSDBMS%%) on %%CxDBMSServerName%%, database %%CxDBMSDBName%%
-- %%CxBasicNETCxString%%
%%CustomCodeBlock%%
