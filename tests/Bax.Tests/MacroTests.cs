/*
 * Exercises the macro parser: %%...%% macros filled from a settings file, from a caller-supplied
 * replacer and from built-ins, plus defaults and [if]/[else]/[endif] blocks. It also covers
 * reading a file with its macros expanded. Each settings object comes from a small file written to
 * its own temp folder.
 */
using System;
using System.IO;
using Brivivio.foundation;
using Xunit;

namespace Bax.Tests
{
    public class MacroTests
    {
        /// <summary>
        /// A replacer handed to replaceMacros. It answers only the owner macro and returns null for
        /// any other, which leaves those macros to the parser's other sources.
        /// </summary>
        class Shop : IClassThatCanReplaceMacros
        {
            public string replaceMacro(object aSender, string aMacro, string aMacroOri, string[] aArgsLower = null, string[] aArgsOri = null)
            {
                return aMacro == "owner" ? "Ana" : null;
            }
        }

        /// <summary>
        /// Writes the given INI-style text to a fresh temp file and loads it, so each test gets its
        /// own settings.
        /// </summary>
        static TbaxSettings settings(string aText)
        {
            string f = Path.Combine(BaxApp.newTempDir("macro"), "m.config");
            File.WriteAllText(f, aText);
            var s = new TbaxSettings();
            s.loadFromFile(f);
            return s;
        }

        [Fact]
        public void S14_ReplaceMacros_SettingsFallbacksBuiltinsAndIf()
        {
            var mp = new TbaxMacroParser();
            mp.setSettingsObj(settings("[App]\r\nName=Shop\r\nMode=prod\r\n"));
            // s.App.Name is read from settings, owner comes from Shop and date is a built-in. The
            // [if] compares the substituted mode, and the text after | is the default used because
            // App.Missing is absent.
            string r = mp.replaceMacros(
                "%%s.App.Name%% by %%owner%% on %%date%%: [if ('%%s.App.Mode%%' == 'prod')]LIVE[else]TEST[endif]; %%s.App.Missing|\"none\"%%",
                new Shop());
            Assert.Equal("Shop by Ana on " + DateTime.Now.ToShortDateString() + ": LIVE; none", r);
        }

        [Fact]
        public void S14_IfConditions_ElseAndNested()
        {
            var mp = new TbaxMacroParser();
            Assert.Equal("B", mp.replaceMacros("[if (1 == 2)]A[else]B[endif]"));
            // The inner [if (0)] is false, so its [else] branch gives "in" inside the outer true
            // block.
            Assert.Equal("yes in", mp.replaceMacros("[if ('x' <> 'y' && 2 > 1)]yes [if (0)]out[else]in[endif][endif]"));
            // evalIfCondition also accepts = and or, and it returns its result as the string
            // "False".
            Assert.Equal("False", sydanoMath.evalIfCondition("'a' = 'b' or 1 > 2"));
            // An HTML conditional comment after an if block is left as it is (it made the parser loop).
            var lTask = System.Threading.Tasks.Task.Run(() => mp.replaceMacros("[if (1 == 1)]A[endif]<!--[if (gte mso 9)]>x<![endif]-->"));
            Assert.True(lTask.Wait(10000));
            Assert.Equal("A<!--[if (gte mso 9)]>x<![endif]-->", lTask.Result);
        }

        [Fact]
        public void S14_SettingsMacroDefaultAfterKey()
        {
            var mp = new TbaxMacroParser();
            mp.setSettingsObj(settings("[App]\r\nName=Shop\r\n"));
            // When a key is missing, the last dotted part serves as its default: App.Color is
            // absent, so "red" comes back.
            Assert.Equal("red", mp.replaceMacros("%%s.App.Color.red%%"));
            // A macro naming no section and having no value yields this marker text.
            Assert.Equal("--NO VALUE FOR MACRO: s.Color--", mp.replaceMacros("%%s.Color%%"));
        }

        [Fact]
        public void S14_ReadContentFromFile_ExpandsWithSettings()
        {
            string f = Path.Combine(BaxApp.newTempDir("macro"), "t.txt");
            File.WriteAllText(f, "Hello %%s.App.Name%%");
            // With an empty replacer array, settings are the only source for the file's macro.
            Assert.Equal("Hello Shop", sydanoString.readContentFromFile(f, settings("[App]\r\nName=Shop\r\n"), new IClassThatCanReplaceMacros[0]));
        }
    }
}
