/*
 * Rewrites lines of code from old modules into the newer API. startUp must run first: it stores
 * the macro parser, whose currentIndentation prefixes each emitted line, and loads literal and
 * regex replacements from compatibilityReplaces.txt. parseCodeAndReturnFinalVersion drops blank
 * lines and indents and joins the rest. When compatibility is requested, it sends each line
 * through processLineOfCodeForCompat, a fixed chain of regex and string rewrites, and then makes
 * two whole-text passes that turn message returns and aWhyCantDelete assignments into
 * cSide.doShowMessage calls. Lines containing listed unsupported names are commented out with the
 * COMPAT11 mark.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Brivivio.foundation;
using System.Text.RegularExpressions;

class ProcDeCodigo 
{
    /// <summary>
    /// Finds .AsX followed by ==, = or the end of the text; the name part excludes parentheses and
    /// operators, so a reference already rewritten to .asX() does not match again.
    /// </summary>
    private static readonly Regex reAsAsAssign = new Regex(@"\.As([^()+""\-*/]+?)(==|=|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    /// <summary>
    /// Finds .AsX followed by whitespace, an operator, ;, a comma, ) or a dot; group 1 is the
    /// property reference that gets the call parentheses.
    /// </summary>
    private static readonly Regex reAsAsRefernce = new Regex(@"(\.As\w+?)(\s|=|\+|\-|\*|/|<|>|;|,|\)|\.)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    
    /// <summary>
    /// Same two patterns for .OldAs; the .As patterns do not hit .OldAs, since they need the dot
    /// directly before As.
    /// </summary>
    private static readonly Regex reOldAsAsAssign = new Regex(@"\.OldAs([^()+""\-*/]+?)(==|=|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    private static readonly Regex reOldAsAsRefernce = new Regex(@"(\.OldAs\w+?)(\s|=|\+|\-|\*|/|<|>|;|,|\)|\.)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>
    /// Params is the text up to the first closing parenthesis.
    /// </summary>
    private static readonly Regex reAddCustomSQLFieldSpec = new Regex(@"AddCustomSQLFieldSpec\((?<Params>(.*?))\)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    /// <summary>
    /// Params runs up to the first ; and still carries the call's closing parenthesis, which
    /// replacePrepareFileToDownload trims off.
    /// </summary>
    private static readonly Regex rePrepareFileToDownload = new Regex(@"xpApp.prepareFileToDownload\((?<Params>(.*?));", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    /// <summary>
    /// Matches return, optional whitespace and a quoted message, through the next ;.
    /// </summary>
    private static readonly Regex reReturnAMsg = new Regex(@"return(\s)*""(.+?);", RegexOptions.Singleline);
    /// <summary>
    /// Group 3 is lazy and needs at least one character, so it takes the opening quote and stops
    /// before the closing one, which the match consumes.
    /// </summary>
    private static readonly Regex reReturnAWhyCantDelete = new Regex(@"aWhyCantDelete(\s*)=(\s*)(.+?)""", RegexOptions.Singleline);

    /// <summary>
    /// Set by startUp; its currentIndentation prefixes every emitted line, including the extra
    /// doShowMessage line from plReplaceFormatCommandResponse.
    /// </summary>
    private static TbaxMacroParser mp;

    /// <summary>
    /// Loaded once by startUp; keys starting with regEx_ are patterns, and the rest are literal
    /// text.
    /// </summary>
    private static Dictionary<string, string> compatReplaces;

    public static void startUp(TbaxMacroParser aMp, string aDirDefFiles)
    {
        mp = aMp;
        compatReplaces = new Dictionary<string, string>();
        // aDirDefFiles is joined without a separator, so it must already end with one.
        sydanoCM.loadFromFile(compatReplaces, aDirDefFiles+"compatibilityReplaces.txt", false, false);
    }

    public static string parseCodeAndReturnFinalVersion(StringCollection aLines, bool aJustCommentLines, bool aProcessLines4Compat)
    {
        string result = string.Empty;
        string itLine;
        foreach(string line in aLines)
        {
            itLine = line;
            // Whitespace-only lines are dropped entirely rather than kept as blank lines.
            if(itLine.Trim().Length < 1)
                continue; 
            
            result += mp.currentIndentation;
            if(aProcessLines4Compat)
            {
                result += processLineOfCodeForCompat(itLine, aJustCommentLines);
            }
            else
            {
                result += itLine;
            }
            result += "\r\n";
        }//each

        // These passes run on the joined text after every line has been rewritten, so their
        // matches can span line breaks.
        if(aProcessLines4Compat)
        {
            result =  returnAMessage(result);
            result = replaceWhyCantDelete(result);
        }
        // Trimming drops the indentation in front of the first line and the trailing line break.
        return result.TrimStart(new char[]{' '}).Trim();
    }

    #region compatibility with old modules
    private static string replaceWhyCantDelete(string aLine)
    {
        Match m = reReturnAWhyCantDelete.Match(aLine);
        string msg;
        // Each pass rewrites the first match and searches again from the start; the loop ends
        // because the rewritten text no longer contains aWhyCantDelete. Example: aWhyCantDelete =
        // "In use"; becomes cSide.doShowMessage("In use"); and keeps the original ;.
        while(m.Success)
        {
            msg = m.Groups[3]+"\"" ;
            aLine = aLine.Remove(m.Index, m.Length);
            aLine = aLine.Insert(m.Index, "cSide.doShowMessage("+msg+")");
            m = reReturnAWhyCantDelete.Match(aLine);
        }
        return aLine;
    }

    private static string returnAMessage(string aLine)
    {
        Match m = reReturnAMsg.Match(aLine);
        string msg;
        
        // Example: return "Saved"; becomes cSide.doShowMessage("Saved"); followed by a bare
        // return; on its own line, so the method still exits; that inserted return; has no quote
        // after it and is not matched again.
        while(m.Success)
        {
            msg = m.Value.Replace("return", string.Empty).TrimEnd(new char[]{';'}).Trim();
            
            aLine = aLine.Remove(m.Index, m.Length);
            aLine = aLine.Insert(m.Index, "cSide.doShowMessage("+msg+");\r\n\t\t\t\treturn;\r\n");
            m = reReturnAMsg.Match(aLine);
        }
        return aLine;
    }

    private static string processLineOfCodeForCompat(string aLine, bool aCommentLines)
    {
        // Entities are unescaped first so that the later checks for >= and <= see the real
        // operators.
        aLine = aLine.Replace("&gt;",">").Replace("&lt;","<");

        //replace as
        aLine = compatReplaceAsComoAsignacion(aLine);
        // Assignments are converted before references: the reference pass adds () to .AsX, and a
        // name with parentheses no longer matches the assignment pattern, so the setter form would
        // be lost.
        aLine = compatReplaceAsComoRef(aLine);

#region casos concretos

        aLine = compatReplaceCasosConcretos(aLine);
#endregion
        aLine = processLinesToComment(aLine);
        // A line marked by processLinesToComment starts with //, so it skips all the rewrites that
        // follow.
        if (aLine.StartsWith("//"))
        { 
            return aLine;
        }

        aLine = compatReplacePropiedadesDeAttr(aLine);

        // Only the first RelationalInstance[...] on a line is rewritten.
        if(aLine.IndexOf("RelationalInstance[")>-1)
        {
            aLine = plReplaceRelationalInstanceFieldRef(aLine);
        }

        aLine = plReplaceCommonObjects(aLine);
        if(aLine.IndexOf("FormatCommandResponse")>-1)
        {
            aLine = plReplaceFormatCommandResponse(aLine);
        }

        // Commenting runs last, after every rewrite, so the converted text is what gets commented
        // out.
        aLine = compatComentaIncompatibCompletas(aLine, aCommentLines);
        return aLine;

    }

    private static string compatComentaIncompatibCompletas(string aLine, bool aCommentLines)
    {
        bool CommentAndIssueWarning = false;
        // Any of these four names, in any case, forces commenting and the recode warning, whatever
        // the caller passed.
        if(aLine.IndexOf("TxpXLLoader", StringComparison.InvariantCultureIgnoreCase)>-1 ||
            aLine.IndexOf("ShowUpLoadPage", StringComparison.InvariantCultureIgnoreCase)>-1 ||
            aLine.IndexOf("FullPermissionLogin", StringComparison.InvariantCultureIgnoreCase)>-1 ||
            aLine.IndexOf("SaveAsXLS", StringComparison.InvariantCultureIgnoreCase)>-1)
        {
            aCommentLines = true;
            CommentAndIssueWarning = true;
        }

        // Lines already starting with // stay as they are; for multi-line text, // is also added
        // after each CRLF.
        if(!aLine.Trim().StartsWith("//") & aCommentLines)
        {
            aLine = "//"+aLine.Replace("\r\n", "\r\n//");
            // With the warning, the output becomes a COMPAT11 note, optional hints and an
            // uncommented throw of TbaxCompatIssueException, so the generated code fails when it
            // reaches this point; the commented original and a separator line follow.
            if(CommentAndIssueWarning)
            {
                string oldLine = aLine;
                aLine = "\r\n//COMPAT11:Se necesita recodificar esta parte.\r\n";
                if(oldLine.IndexOf("FullPermissionLogin")>-1)
                {
                    aLine += "//Las operaciones de escritura sobre archivos se deben llevar a cabo \r\n//dentro de sydanoAppCfg.pathLocalData, siendo así ya no se requiere FullPermissionLogin\r\n";
                }
                if(oldLine.IndexOf("SaveAsXLS", StringComparison.InvariantCultureIgnoreCase)>-1)
                {
                    aLine += "//SaveAsXLS ya no existe, usar en su lugar antes de crear el reporte: rep.createXLS = true;\r\n";
                }

                aLine += @"throw new TbaxCompatIssueException(""Problemas de compatiblidad con la versión 1.1. Se necesita recodificar esta parte."");" + "\r\n";

                aLine += oldLine + "\r\n////********************************************************************************\r\n";
            }
        }

        return aLine;
    }

    private static string compatReplacePropiedadesDeAttr(string aLine)
    {
#region ReadOnly, Visible y Required
        // Example: ctl.Visible = false; becomes roughly ctl.setVisible(false);, while comparisons
        // using == or != are left unchanged.
        aLine = plReplaceReadOnlyAssign(aLine, ".ReadOnly", ".setReadOnly");
        aLine = plReplaceReadOnlyAssign(aLine, ".Visible", ".setVisible");
        aLine = plReplaceReadOnlyAssign(aLine, ".Required", ".setRequired");
#endregion
        return aLine;
    }
    private static string compatReplaceCasosConcretos(string aLine)
    {
        // Each of the two patterns is rewritten at its first match only.
        Match m = reAddCustomSQLFieldSpec.Match(aLine);
        if(m.Success)
        {
            aLine = replaceAddCustomSQLFieldSpec(aLine, m);
        }
        m = rePrepareFileToDownload.Match(aLine);
        if(m.Success)
        {
            aLine = replacePrepareFileToDownload(aLine, m);
        }
        return aLine;
    }

    private static string compatReplaceAsComoRef(string aLine)
    {
        Match m = reAsAsRefernce.Match(aLine);
        // The loop searches again from the start after each rewrite and ends because .asX() is
        // followed by (, which the pattern does not accept. Example: f.AsInteger + 1 becomes
        // f.asInteger() + 1.
        while(m.Success)
        {
            aLine = plReplaceAsAsReference(aLine, m, ".As", ".as");
            m = reAsAsRefernce.Match(aLine);
        }

        m = reOldAsAsRefernce.Match(aLine);
        while(m.Success)
        {
            aLine = plReplaceAsAsReference(aLine, m, ".OldAs", ".oldAs");
            m = reOldAsAsRefernce.Match(aLine);
        }
        return aLine;
    }

    private static string compatReplaceAsComoAsignacion(string aLine)
    {
        Match m;
        // The 500-pass limit bounds the loop: a match that ends at the end of the text is neither
        // converted nor a comparison, so nothing changes and the same match repeats until the
        // limit.
        int safetyLock = 0;
        do
        {
            m = reAsAsAssign.Match(aLine);
            if(!m.Success)
                break;
            // The name pattern allows !, < and >, so a comparison such as .AsInteger != 3 matches
            // with the = of != as its end. These endings are filtered out here and stop the loop,
            // leaving any later assignment on the line unconverted.
            if(m.Value.EndsWith("=") && !m.Value.EndsWith("==") && !m.Value.EndsWith("!=") && !m.Value.EndsWith(">=") && !m.Value.EndsWith("<="))
                aLine = plReplaceAsAsAssign(aLine, m, "As");

            if(m.Value.EndsWith("==") || m.Value.EndsWith("!=") || m.Value.EndsWith(">=") || m.Value.EndsWith("<="))
                break;
            safetyLock++;
        } while (safetyLock != 500);

        safetyLock = 0;
        do
        {
            m = reOldAsAsAssign.Match(aLine);
            if(!m.Success)
                break;
            if(m.Value.EndsWith("=") && !m.Value.EndsWith("==") && !m.Value.EndsWith("!=") && !m.Value.EndsWith(">=") && !m.Value.EndsWith("<="))
                aLine = plReplaceAsAsAssign(aLine, m, "OldAs");

            if(m.Value.EndsWith("==") || m.Value.EndsWith("!=") || m.Value.EndsWith(">=") || m.Value.EndsWith("<="))
                break;
            safetyLock++;
        } while (safetyLock != 500);
        return aLine;
    }

    /// <summary>
    /// Splits the line around RelationalInstance[ and the next ], so a + RelationalInstance["qty"]
    /// becomes a + relInstance.f("qty"), and the rest of the line is kept after it.
    /// </summary>
    private static string plReplaceRelationalInstanceFieldRef(string aLine)
    {
        string rel = sydanoString.getToken(ref aLine, string.Empty, "RelationalInstance[", true, true);
        string field = sydanoString.getToken(ref aLine, string.Empty, "]", true, true);
        rel+="relInstance.f("+field+")";
        return rel+aLine;
    }

    private static string plReplaceReadOnlyAssign(string aLine, string aProp, string aReplacement)
    {
        // aProp starts with a dot, which the leading backslash escapes; the lazy gap stops at the
        // first ==, != or =, and only a plain = leads to a rewrite.
        Regex reReadOnlyAssign = new Regex(@"\"+aProp+"(.*?)(==|!=|=)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        Match m = reReadOnlyAssign.Match(aLine);
        if(!m.Success || m.Groups[2].Value != "=")
            return aLine;

        string parsedLine = sydanoString.getToken(ref aLine, string.Empty, aProp, true, true);
        // Every = left in the value is removed and ; is trimmed from its ends before it becomes
        // the setter's argument.
        parsedLine += aReplacement+"("+aLine.Replace("=", string.Empty).Trim(new char[]{';'})+");";
        return parsedLine;
    }

    private static string replacePrepareFileToDownload(string aLine, Match aMatchResult)
    {
        string newSyntax = "sydanoDownloadManager.prepareDownload(";
        // Trailing ) are stripped, the arguments are split on commas and the first one is dropped.
        // Example: xpApp.prepareFileToDownload(a, b, c); gives
        // sydanoDownloadManager.prepareDownload( b,  c); because each piece keeps its leading
        // space.
        string[] prms = aMatchResult.Groups["Params"].Value.TrimEnd(new char[]{')'}).Split(new char[]{','});
        string separator = string.Empty;
        for(int i=1; i < prms.Length; i++)
        {
            newSyntax += separator+prms[i];
            separator = ", ";
        }
        aLine = aLine.Remove(aMatchResult.Index, aMatchResult.Length);
        aLine = aLine.Insert(aMatchResult.Index, newSyntax+");");
        return aLine;
    } 

    private static string replaceAddCustomSQLFieldSpec(string aLine, Match aMatchResult)
    {
        string newAddFormat = "sqlCustomFieldAdd(";
        // With fewer than five arguments, the second one is written twice. Example:
        // AddCustomSQLFieldSpec(a,b,c) becomes sqlCustomFieldAdd(a, b, b, c); with five or more,
        // the arguments are copied as they are.
        string[] prms = aMatchResult.Groups["Params"].Value.Split(new char[]{','});
        int prmsSize = prms.Length;
        int counter= 0;
        string separator = string.Empty;
        foreach(string itPrm in prms)
        {
            newAddFormat += separator+itPrm;
            separator = ", ";
            counter++;
            if(counter == 2 && prmsSize < 5)
            {
                newAddFormat += separator+itPrm;
            }

        }

        aLine = aLine.Remove(aMatchResult.Index, aMatchResult.Length);
        aLine = aLine.Insert(aMatchResult.Index, newAddFormat+")");

        return aLine;
    }


    private static string processLinesToComment(string aLine)
    {
        // Any of these substrings, in any case, marks the whole line with the COMPAT11 comment.
        if(aLine.IndexOf("TheUser.AppLogger", StringComparison.OrdinalIgnoreCase)>-1 || 
            aLine.IndexOf("TheUser.LogError",StringComparison.OrdinalIgnoreCase)>-1 ||
            aLine.IndexOf("___xpcfErr =", StringComparison.OrdinalIgnoreCase)>-1 ||
            aLine.IndexOf(".BLOBPath", StringComparison.OrdinalIgnoreCase)>-1 ||
            aLine.IndexOf("else //xpcf debug", StringComparison.OrdinalIgnoreCase)>-1 ||
            aLine.IndexOf("UseConverterXToPDF", StringComparison.OrdinalIgnoreCase)>-1  ||
            aLine.IndexOf("UseConvertXToPDF", StringComparison.OrdinalIgnoreCase)>-1)
        {
            return theDefaults.cCompat11CommentMark+aLine;
        }


        return aLine;
    }

    private static string plReplaceFormatCommandResponse(string aLine)
    {
        // The match runs from a return, or from the start of the line, through
        // FormatCommandResponse; removing it drops the return keyword or any assignment target and
        // leaves only the argument list.
        Match m = Regex.Match(aLine, @"(return(.+?)|^(.+?)|)FormatCommandResponse", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        string res = aLine.Remove(m.Index, m.Length);
        res = res.Trim(new char[]{'(', ')', ';'});
        string cmd = sydanoString.getToken(ref res, string.Empty, ",", true, true).Replace("TxpClass.", string.Empty);
        List<string> prms = new List<string>(5);
        string prm;
        // Quoted arguments are read from quote to quote, so commas inside a message do not split
        // it, and any text after the closing quote up to the next comma stays with it.
        do
        {
            res = res.Trim();
            if(res.StartsWith("\""))
            {
                prm = sydanoString.getToken(ref res, "\"", "\"", true, true);
                prm = "\""+prm+"\"";
                prm += sydanoString.getToken(ref res, string.Empty, ",", true, true);
                prms.Add(prm);
                continue;
            } 
            prms.Add(sydanoString.getToken(ref res, string.Empty, ",", true, true));

        }while(res.Length>0);

        string showMessageParams = string.Empty;
        string separator = string.Empty;
        for(int i=1; i < prms.Count; i++)
        {
            showMessageParams += separator+prms[i];
            separator = ",";
        }


        // The command name loses TxpClass. and its ccmdexec prefix becomes cSide.do, so
        // TxpClass.ccmdexecRefresh turns into cSide.doRefresh.
        cmd = cmd.Replace("ccmdexec", "cSide.do");
        string showMessageFormat = "cSide.doShowMessage({0});";
        string cmdFormat = cmd+"({0});";
        int prmsCount = prms.Count;
        if(prmsCount == 0)
        {//no parameters were provided
            cmdFormat = string.Format(cmdFormat, string.Empty);
        }
        else
        {
            // An empty string literal or String.Empty as the first argument produces a command
            // call with no arguments.
            if(prms[0].Trim() == "\"\"" || prms[0].Trim()=="String.Empty")
            {
                prms[0] = string.Empty;
            }
            cmdFormat = string.Format(cmdFormat, prms[0]);
            
            if(showMessageParams.Length > 0)
            {//there are message parameters to replace
                showMessageFormat = string.Format(showMessageFormat, showMessageParams);
            }
        }

        aLine = cmdFormat;
        // Arguments after the first go to a separate doShowMessage line, indented like the current
        // code.
        if(prms.Count > 1)
        {
            //there are parameters for Message
            aLine += "\r\n"+mp.currentIndentation+showMessageFormat;
        } 
        return aLine;
    }

    private static string plReplaceCommonObjects(string aLine)
    {
        foreach(KeyValuePair<string, string> itPair in compatReplaces)
        {   
            // For keys prefixed regEx_, the six prefix characters are removed and the rest is used
            // as a pattern; other keys are literal replacements.
            if(itPair.Key.StartsWith("regEx_"))
            {
                aLine =  Regex.Replace(aLine, itPair.Key.Remove(0, 6), itPair.Value);
                continue;
            }
            aLine = aLine.Replace(itPair.Key, itPair.Value);
        }
        aLine = camelizeExpression(aLine, "xpOSFiles", "sydanoOSFiles");
        aLine = camelizeExpression(aLine, "xpString", "sydanoString");

        // aWhyCantSave = expr; turns into cSide.doShowMessage(expr);, built from the expression of
        // the first match.
        Regex re = new Regex(@"aWhyCantSave(\s+?)=(.+?);", RegexOptions.IgnoreCase|RegexOptions.Multiline|RegexOptions.Singleline);
        Match m = re.Match(aLine);
        if(m.Success)
        {
            Group g = m.Groups[2];
            aLine=  re.Replace(aLine, "cSide.doShowMessage("+g.Value.Trim()+");");
        }

        return aLine;
    }

    private static string camelizeExpression(string aLine, string aExp, string aReplacement)
    {
        // The pre-check is case-sensitive, while the pattern used for the replacement ignores
        // case.
        if(aLine.IndexOf(aExp+".")>-1)
        {
            Regex re = new Regex(aExp+@"\.(.)",RegexOptions.IgnoreCase|RegexOptions.Multiline|RegexOptions.Singleline);
            Match m;
            Group g;
            do
            {
                m = re.Match(aLine);
                if(!m.Success)
                    break;
                g = m.Groups[1];
                // Replace changes every occurrence of the matched text, lowering the first member
                // letter, e.g. xpString.Trim becomes sydanoString.trim.
                aLine = aLine.Replace(m.Value, aReplacement+"."+g.Value.ToLower());
            }while(m.Success);
        }

        return aLine;

    }

    private static string plReplaceAsAsReference(string aLine, Match aMatchResults, string sAsReplacementSearch, string sAsReplacementNewVal)
    {
        // Every occurrence of the matched name is replaced at once, not only the one at the match
        // position.
        string orgPropertyName = aMatchResults.Groups[1].Value;
        string rplPropertyName = orgPropertyName.Replace(sAsReplacementSearch, sAsReplacementNewVal)+"()";
        aLine = aLine.Replace(orgPropertyName, rplPropertyName);
        return aLine;
    }

    private static string plReplaceAsAsAssign(string aLine, Match aMatch, string aAsReplacement)
    {
        // Everything from the match to the end of the line, with ; trimmed from its ends, is split
        // at the first =: the left side becomes the setter and the right side its argument.
        // Example: f.AsString = x; becomes f.setAsString ( x);.
        string cmd = aLine.Substring(aMatch.Index).Trim(new char[]{';'});
        cmd =  sydanoString.getToken(ref cmd, string.Empty, "=", true, true).Replace("."+aAsReplacement, ".set"+aAsReplacement)+"("+cmd+");";
        return aLine.Substring(0, aMatch.Index)+cmd;
    }
    #endregion

    
}
