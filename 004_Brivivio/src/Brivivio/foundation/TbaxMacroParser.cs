/*
 * Expands template text: %%name%% and [[name]] macros are replaced with values, then [if
 * (...)]...[else]...[endif] blocks are resolved and their markers stripped. replaceMacros drives
 * the loop, and each macro goes through doReplaceMacro, which splits pipe-separated alternatives
 * and tries each in turn. Each alternative is tried first as an inline function or dotted object
 * lookup, then as a built-in name such as now or date, then by the registered replacers in a fixed
 * order. The resource set, settings, dictionary and replacers are supplied through setters before
 * expansion. With indentation capture on, a stack of subject strings lets a nested call from a
 * replacer restore the outer text, and currentIndentation holds the spaces before the macro being
 * resolved.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace Brivivio.foundation {
  public sealed class TbaxMacroParser {
    private MethodToGetAStringToReplaceAMacro customReplaceMethod;
    private readonly object owner;
    private TbaxResourceSet resSet;
    /// <summary>
    /// Replacers consulted last by tryToGetValueFromObjects; set either by
    /// registerObjectsThatCanReplaceMacros or, when nothing was registered, by the params array of
    /// each replaceMacros call.
    /// </summary>
    private IClassThatCanReplaceMacros[] objectsThatCanReplaceMacros;
    private bool objectsThatCanReplaceMacrosRegistered;
    private TbaxSettings settingsObject;
    private Dictionary<string,string> dictionary;
    /// <summary>
    /// Stack of texts under expansion, one per active replaceMacros call, so nested calls can
    /// restore subjectString for the outer call on return.
    /// </summary>
    private Stack<string> subjectStrings;
    private Stack<string> indetations;
    string subjectString;
    bool captureIndentation;
    bool traceExceptionsInUserCode;
    
    /// <summary>
    /// Lazy match, so "%%a%% %%b%%" yields two macros instead of one spanning both.
    /// </summary>
    readonly Regex regexPorcPorc = new Regex("%%.+?%%");
    /// <summary>
    /// Excludes brackets inside, so only the innermost [[...]] matches and nested macros resolve
    /// inside-out.
    /// </summary>
    readonly Regex regexCorcCorc = new Regex(@"\[\[[^\[\]]*\]\]");
    
    /// <summary>
    /// One [if]...[else]...[endif] block: the marker matches it owns, their character offsets in
    /// the text, and any nested blocks found between them.
    /// </summary>
    private class TbaxIfSentenceInfo {
      List<TbaxIfSentenceInfo> inners = new List<TbaxIfSentenceInfo>();
      private string ifSentence;
      int idxIF = -1, idxELSE = -1, idxEND = -1;
      int posIniIF = -1, lenIF = -1, posIniELSE = -1, posIniEND = -1;
      bool conditionalComment;

      /// <summary>
      /// Starts at the [if] at aStartIdx and walks forward. An inner [if] recurses and resumes
      /// after that block's [endif], so only markers at this level become this block's [else] or
      /// [endif]. Returns the index of this block's [endif], or the match count when it is never
      /// closed.
      /// </summary>
      public int getIdx (List<Match> aGrps,int aStartIdx) {
        idxIF = aStartIdx;
        posIniIF = aGrps[idxIF].Index;
        lenIF = aGrps[idxIF].Length;
        ifSentence = aGrps[idxIF].Value;
        
        for (int i=aStartIdx+1;i<aGrps.Count;i++) {
          Match M = aGrps[i];
          if (M.Success) {
            if (M.Value.StartsWith("[else")) {
              idxELSE = i;
              posIniELSE = aGrps[idxELSE].Index;
            } else if (M.Value.StartsWith("[endif")) {
              idxEND = i;
              posIniEND = aGrps[idxEND].Index;
              return i;
            } else { 
              TbaxIfSentenceInfo innerLvl = new TbaxIfSentenceInfo();
              i = innerLvl.getIdx(aGrps,i);
              inners.Add(innerLvl);
            }
            
          }
        }
        return aGrps.Count;
      }
      
      /// <summary>
      /// Removes the branch not taken. The removal at the higher offset is done before the [if]
      /// header is touched, so posIniIF stays valid. When true, the else branch is cut and the
      /// header is overwritten with "[else]". When false, the text from [if] up to the [else] or
      /// [endif] marker is cut. Either way only bare [else]/[endif] markers remain, which
      /// regexRemoveFinal strips later. Nested blocks are left for later passes of replaceMacros.
      /// </summary>
      public string eval(string aStr) {
        if (conditionalComment) return aStr;
        bool isTrue = false;
        int ini,ln;
        if (isTrueIf(ifSentence)) {
          if (idxELSE>-1)
            ini = posIniELSE;
          else
            ini = -1;
          ln = posIniEND - ini;
          isTrue = true;
        } else {
          ini = posIniIF;
          if (idxELSE>-1)
            ln = posIniELSE-ini;
          else
            ln = posIniEND-ini;
        }
        if (ini > -1) aStr = aStr.Remove(ini,ln);
        if (isTrue) {
          aStr = aStr.Remove(posIniIF,lenIF);
          aStr = aStr.Insert(posIniIF,"[else]");
        }
        return aStr;
      }
      
      /// <summary>
      /// Strips brackets and "if", then either hands comparisons and logical operators to the
      /// external condition evaluator after normalising ==, &amp;&amp;, ||, != and double quotes,
      /// or treats a single value as a boolean. Example: "[if (!0)]" becomes "0" with negation, so
      /// it yields true. Any value other than "0" or "false" counts as true.
      /// </summary>
      private static bool isTrueIf (string aIfPart) {
        aIfPart = aIfPart.Trim().Trim(new char [] {'[',']'}).ToLower();
        aIfPart = aIfPart.Replace("if",string.Empty).Trim();
        
        if (   aIfPart.IndexOf("=")  > -1
            || aIfPart.IndexOf("==") > -1
            || aIfPart.IndexOf(">")  > -1
            || aIfPart.IndexOf("<")  > -1
            || aIfPart.IndexOf("&&")  > -1
            || aIfPart.IndexOf("||")  > -1
            || aIfPart.IndexOf("and")  > -1
            || aIfPart.IndexOf("or")  > -1
            || aIfPart.IndexOf("!=")  > -1
            || aIfPart.IndexOf("<>")  > -1) {
        	  aIfPart = aIfPart.Replace("\r",string.Empty).Replace("\n",string.Empty);
          aIfPart = aIfPart.Replace("==","=").Replace("&&","and").Replace("||","or").Replace("!=","<>").Replace("\"","'");
          return sydanoString.isTrue(sydanoMath.evalIfCondition(aIfPart));
        }

        aIfPart = aIfPart.Trim(new char [] {' ','(',')'}).Trim();
        bool neg = aIfPart.StartsWith("!");
        if (neg) {
          aIfPart = aIfPart.Replace("!","");
          aIfPart = aIfPart.Trim();
        }
        bool R = !((aIfPart == "0") || (aIfPart == "false"));
        if (neg) R = !R;
        return R;
      }
      
      public void setIsHTMLConditionalComment(bool aCondCmnt) {
        conditionalComment = aCondCmnt;
      }
    }
    
    /// <summary>
    /// Matches an [if ...] that starts a line or follows a character other than '&lt;', '!' or '-',
    /// so HTML "&lt;!--[if" conditional comments are not taken as template conditions.
    /// </summary>
    private static readonly Regex regexObjIFNOTComment = new Regex(@"([^\<\!\-\-]|^)\[if.*?.*?.*?\]", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Singleline);
    private static readonly Regex regexObjIFELSE = new Regex(@"\[if.*?\(.*?\).*?\]|\[else\]|\[endif\]", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>
    /// With no owner, only the custom method and replacer objects can resolve non-built-in macros.
    /// </summary>
    public TbaxMacroParser() : this(null) { }
    
    public TbaxMacroParser(object aOwner) {
      owner = aOwner;
      captureIndentation = false;
    }
    
    public bool setTraceExceptionsInUserCode {
      set { traceExceptionsInUserCode = value; }
    }
    
    private bool useFunctionsInMacros = true;
    public void setUseFunctionsInMacros(bool aVal) {
      useFunctionsInMacros = aVal;
    }
    
    /// <summary>
    /// Turning capture on resets both stacks; call it between expansions, not from a replacer
    /// during one.
    /// </summary>
    public void setCaptureIndentation(bool aVal) {
      captureIndentation = aVal;
      if (captureIndentation) {
        subjectStrings = new Stack<string>();
        indetations = new Stack<string>();
      } else {
        subjectStrings = null;
        indetations = null;
      }
    }
    
    public string replaceMacros(string aStr,params IClassThatCanReplaceMacros[] aObjectsThatCanReplaceMacros)
    {
      if (captureIndentation) {
        subjectString = aStr;
        subjectStrings.Push(subjectString);
      }
      // An explicit registration takes precedence over the arguments of every later call.
      if (!objectsThatCanReplaceMacrosRegistered)
        objectsThatCanReplaceMacros = aObjectsThatCanReplaceMacros;

      bool bail = false; 
      // Each pass replaces all %% macros and then one [[ ]] macro. Replacement values may contain
      // new macros, so the loop repeats until no opener remains.
      while ((aStr.IndexOf("%%") > -1) || (aStr.IndexOf("[[") > -1)) {
        aStr = regexPorcPorc.Replace(aStr, doReplaceMacro);

        // Catches macros that the bulk Replace produced in its own output.
        while (aStr.IndexOf("%%") > -1) {
          Match oneMacro1 = regexPorcPorc.Match(aStr);
          if (oneMacro1.Success) {  
            string newStr = doReplaceMacro(oneMacro1);
            aStr = aStr.Remove(oneMacro1.Index,oneMacro1.Length).Insert(oneMacro1.Index,newStr);
            if (captureIndentation) subjectString = aStr;
          } else {
            // A lone "%%" with no closing pair can never match, so stop instead of looping
            // forever.
            bail = true;
            break;
          }
        }
        
        Match oneMacro2 = regexCorcCorc.Match(aStr);
        if (oneMacro2.Success) {  
          string newStr = doReplaceMacro(oneMacro2);
          aStr = aStr.Remove(oneMacro2.Index,oneMacro2.Length).Insert(oneMacro2.Index,newStr);
        } else if (aStr.IndexOf("[[") > -1) {
          break;
        }
        
        if (captureIndentation) subjectString = aStr;
        if (bail) break;
      }
      if (regexObjIFNOTComment.IsMatch(aStr)) {
        // Each eval turns the handled [if] into [else], so the next scan finds the following
        // unresolved block; getIFSentence returning null ends the loop.
        while (regexObjIFNOTComment.IsMatch(aStr)) {
          TbaxIfSentenceInfo ifSentence = getIFSentence(aStr);
          if (ifSentence == null) break;
          aStr = ifSentence.eval(aStr);
          if (captureIndentation) subjectString = aStr;
        }
        
        aStr = regexRemoveFinal.Replace(aStr,string.Empty);
      }
      // Restores the caller's subject string when this call was nested inside a replacer.
      if (captureIndentation) {
        subjectStrings.Pop();
        subjectString = subjectStrings.Count > 0 ? subjectStrings.Peek() : string.Empty;
      }
      return aStr;
    }
    
    
    /// <summary>
    /// Collects [if]/[else]/[endif] matches starting at the first [if] not preceded within four
    /// characters by "&lt;!--". Later markers are all collected, and getIdx decides which belong to
    /// this block. Returns null when no such [if] exists.
    /// </summary>
    private static TbaxIfSentenceInfo getIFSentence(string aStr) {
        List<Match> lGrps = new List<Match>();
        bool conditionalComment = false;
        
        bool foundIf = false;
        for (Match MIF = regexObjIFELSE.Match(aStr);MIF.Success;MIF=MIF.NextMatch()) {
          if (!foundIf && MIF.Value.StartsWith("[if")) {
            if (MIF.Index <= 4)
              conditionalComment = false;
            else
              conditionalComment = (aStr.Substring(MIF.Index-4,4).IndexOf("<!--") > -1);
            foundIf = !conditionalComment;
          }
          if (foundIf)
            lGrps.Add(MIF);
        }
        if (lGrps.Count == 0) return null;
        TbaxIfSentenceInfo ifSentenceInfo = new TbaxIfSentenceInfo();
        ifSentenceInfo.setIsHTMLConditionalComment(conditionalComment);
        ifSentenceInfo.getIdx(lGrps,0);
        return ifSentenceInfo;
    }

    /// <summary>
    /// Removes leftover [else]/[endif] markers not preceded by "&lt;!". When a marker stands alone
    /// on a line, its leading blanks and trailing CRLF go too, so no empty line is left.
    /// </summary>
    const string cExp = @"(( |\t)*(?<!<!)(\[endif\]|\[else\])(( |\t)*)\r\n)|(?<!<!)\[endif\](( |\t)*)|(?<!<!)\[else\](( |\t)*)";
    readonly Regex regexRemoveFinal = new Regex(cExp,RegexOptions.Multiline);
    const char cAlifIdSeparator = '.';
    /// <summary>
    /// Strips every '[', '%' and ']' character, then treats '|' as a fallback separator unless "||"
    /// appears, which is kept whole as a logical operator. Example: %%user|guest|"anon"%% tries
    /// user, then guest, then returns anon. A quoted part is a literal only after the first
    /// position. If every part fails, a visible placeholder text is returned.
    /// </summary>
    private string doReplaceMacro(Match aMacro) {
      string aux = aMacro.Value.Replace("[",string.Empty).Replace("%",string.Empty).Replace("]",string.Empty);
      string auxL = aux.ToLower();
      string[] parts; 
      string[] partsOri;
      if ((aux.IndexOf("|") > -1) && (aux.IndexOf("||") == -1)) {
        parts = auxL.Split('|');     
        partsOri = aux.Split('|');
      } else {
        parts = new string[1];
        partsOri = new string[1];
        parts[0] = auxL;
        partsOri[0] = aux;
      }
      
      for (int i=0;i < parts.Length;i++) {
        if ((parts[i].StartsWith("\"")) && (i>0)) 
          return partsOri[i].Replace("\"",string.Empty);
        
        // Saves the outer indentation before computing this macro's; lookForMacroValue pops it
        // back after resolving.
        if (captureIndentation) {  
          indetations.Push(currentIndentation);
          getCurrentIndentation(aMacro.Index);
        }
        string ss = lookForMacroValue(parts[i],partsOri[i]);
        if (ss != null) return ss;
      }
      
      return "--NO VALUE FOR MACRO: " + aux + "--";
    }

    private string lookForMacroValue(string aMacroLower, string aMacroOri) {
      traceExceptionsInUserCode = true;
      if (traceExceptionsInUserCode) {
        string R = doLookForMacroValue(aMacroLower,aMacroOri);
        if (captureIndentation) currentIndentation = indetations.Pop();
        return R;
      }

      try {
        return doLookForMacroValue(aMacroLower,aMacroOri);
      } catch (Exception E) {
        string Msg = "Error replacing MACRO: " + aMacroOri + ". Msg: " + E.Message;
        if (E.InnerException != null)
          Msg += E.InnerException.StackTrace;
        throw new TbaxException(Msg,E);
      } finally {
        if (captureIndentation) currentIndentation = indetations.Pop();
      }
    }

    readonly Regex regFuncParams = new Regex(@"\(.*\)", RegexOptions.Singleline);
    readonly Regex regSepParamsByQuotes = new Regex(@"""([^""]+)""|\s*([^""\s]+)",RegexOptions.Singleline);
    
    /// <summary>
    /// Function call or dotted lookup first, then built-in names, then the replacers with no
    /// arguments.
    /// </summary>
    private string doLookForMacroValue (string aMacroLower, string aMacroOri) {
      string aux = null;
      
      if (this.useFunctionsInMacros) 
        aux = doProcessFunctionInMacro(aMacroLower,aMacroOri);
      if (aux != null) return aux;
      
      aux = getDefaultMacroValue(aMacroLower);
      if (aux != null) return aux;
      
      return tryToGetValueFromObjects (aMacroLower,aMacroOri,null,null);
    }

    private string doProcessFunctionInMacro(string aMacroLower, string aMacroOri) {
      //Nota: debo revisar primero si la macro tiene parentesis: el parse de macros con comparaciones tiene parentesis
      if (aMacroLower.IndexOf("==") == -1 && aMacroLower.IndexOf(">") == -1 && aMacroLower.IndexOf("<") == -1 && aMacroLower.IndexOf("!=") == -1) {  
        Match m = regFuncParams.Match(aMacroLower);
        if (m.Success) {
          // Takes the argument text from the original-case string at the same offsets, keeping
          // argument case.
          string aParamsOri = aMacroOri.Substring(m.Index,m.Length);
          return getMacroFunctionValue(aMacroLower,aMacroOri,aParamsOri);
        }
      }
      
      if (aMacroLower.IndexOf(cAlifIdSeparator) > -1)
        return getMacroCalifObjValue(aMacroLower,aMacroOri);
      return null;
    }

    /// <summary>
    /// Asks the custom method, then the owner if it implements the interface, then each non-null
    /// replacer; the first non-null answer wins.
    /// </summary>
    private string tryToGetValueFromObjects(string aMacroLower, string aMacroOri
                                           ,string[] aArgsLower=null,string[] aArgsOri=null) {
      string R;
      
      if (customReplaceMethod != null) {
        R = customReplaceMethod(owner,aMacroLower,aMacroOri,aArgsLower,aArgsOri);
        if (R != null) return R;
      }
      
      if (owner is IClassThatCanReplaceMacros) {
        R = (owner as IClassThatCanReplaceMacros).replaceMacro(owner,aMacroLower,aMacroOri,aArgsLower,aArgsOri);
        if (R != null) return R;
      }
      
      foreach (IClassThatCanReplaceMacros obRepl in objectsThatCanReplaceMacros) {
        if (obRepl != null) {
          R = obRepl.replaceMacro(owner,aMacroLower,aMacroOri,aArgsLower,aArgsOri);
          if (R != null) return R;
        }
      }
      
      return null;
    }

    public string currentIndentation;
    /// <summary>
    /// Counts only spaces directly before the macro in the current subject text. Example: "
    /// %%x%%" gives four spaces; a tab or other character stops the count.
    /// </summary>
    private void getCurrentIndentation(int aIdx) {
      currentIndentation = string.Empty;
      for (int i=(aIdx-1);i>-1;i--) {
        if ((i >= subjectString.Length) || (subjectString[i] != ' ')) break;
        currentIndentation += " ";
      }
    }
    
    /// <summary>
    /// Values use the current local time and culture. Names must already be lower case, as callers
    /// pass the lowered macro.
    /// </summary>
    static string getDefaultMacroValue(string aMacro) {
      switch (aMacro) {
        case "now" :
            return DateTime.Now.ToString("dd/MMM/yyyy") + " " + DateTime.Now.ToShortTimeString();
        case "date" :
            return DateTime.Now.ToShortDateString();
        case "time" :
            return DateTime.Now.ToShortTimeString();
        case "timestamp" :
            return DateTime.Now.ToString("dd/MMM/yyyy HH:mm:ss.FFFFFFF");
        case "isproductionmode" :
            return sydanoAppCfg.isProductionMode().ToString().ToLower();
      }
      return null;
    }

    /// <summary>
    /// The name is the lowered text before "(". Arguments are quoted strings or blank-separated
    /// tokens, trimmed of parentheses, commas, quotes and spaces; empty ones are dropped. Example:
    /// ("a b.txt") yields tokens "(", "a b.txt" and ")", leaving one argument, a b.txt. Only
    /// loadfile is handled here; other names go to the replacers with the arguments.
    /// </summary>
    private string getMacroFunctionValue (string aMacroLowerCase, string aMacroOriginal, string aParamsOri) {
      string funcName = sydanoString.getUntil(aMacroLowerCase,"(");
      
      MatchCollection mc = regSepParamsByQuotes.Matches(aParamsOri);
      List<string> paramsOri = new List<string>(mc.Count);
      List<string> paramsLwr = new List<string>(mc.Count);
      foreach (Match M in mc) {
        string s = M.Value.TrimStart(new char [] {'('}).TrimEnd(new char [] {')'});
        s = s.TrimEnd(new char [] {',','"',' '}).TrimStart(new char [] {'"',' '});
        if (s.Length > 0) {
          paramsOri.Add(s);
          paramsLwr.Add(s.ToLower());
        }
      }
      
      switch (funcName) {
        case "loadfile":
            // A missing file yields an empty string instead of an error, while a missing argument
            // throws.
            if (paramsOri.Count == 0) throw new TbaxException("No file name spec for macro: " + aMacroOriginal);
            string FN = paramsOri[0].Trim();
            if (File.Exists(FN)) 
              return sydanoString.readStringFromFile(FN);
            else
              return string.Empty;
      }
      return tryToGetValueFromObjects (funcName, aMacroOriginal,paramsLwr.ToArray(),paramsOri.ToArray());
    }

    /// <summary>
    /// Called only when the macro contains '.', so parts always has at least two elements. The
    /// first part selects rs, s/settings or dict; any other prefix is passed to the replacers with
    /// all parts as arguments.
    /// </summary>
    private string getMacroCalifObjValue(string aMacroLowerCase, string aMacroOriginal) {
      
      string[] parts = aMacroLowerCase.Split(cAlifIdSeparator); 
      string[] partsOri = aMacroOriginal.Split(cAlifIdSeparator);
      string objIdentifier = parts[0]; 
      switch (objIdentifier) {
        case "rs" :
          if (resSet == null)
            throw new TbaxException("NO Cultural Resource Set For MACRO: " + aMacroLowerCase);
          // An empty resource string returns null, so the next pipe alternative can be tried.
          string val = resSet.getString("server",parts[1],parts[1]);
          if (val.Length > 0) return val;
          return null;
        case "s" :
        case "settings" :
          if (settingsObject == null)
            throw new TbaxException("NO SETTING OBJECT FOR MACRO: " + aMacroLowerCase);
          // Form s.section.key.default. With fewer than three parts, S is empty and the default at
          // index 3, or null, is used.
          string S = parts.Length > 2 ? settingsObject.getString(parts[1],parts[2],null) : string.Empty;
          if (S.Length == 0) {
            if (partsOri.Length > 3) return partsOri[3];
            return null;
          } else {
            return S;
          }               
        case "dict" :
          if (dictionary == null)
            throw new TbaxException("NO DICTIONARY<String, String> OBJECT FOR MACRO: " + aMacroLowerCase);
          string vl;
          // Tries the lowered key, then the original case; the third dotted part is the default.
          if (!dictionary.TryGetValue(parts[1],out vl))
            if (!dictionary.TryGetValue(partsOri[1],out vl))
              vl = null;
          if ((vl == null) && (partsOri.Length > 2))
            return partsOri[2];
          return vl;
      }
      
      return tryToGetValueFromObjects (objIdentifier,partsOri[0],parts, partsOri);
    }
    
    public void setResourceSet(TbaxResourceSet aResSet) {
      resSet = aResSet;
    }
    
    public void setSettingsObj(TbaxSettings aSettingsObject) {
      settingsObject = aSettingsObject;
    }
    
    public void setDictionaryObj(Dictionary<string,string> aDictionary) {
      dictionary = aDictionary;
    }
    
    public void registerDefaultReplacementMethod(MethodToGetAStringToReplaceAMacro aDefaultMethodToReplaceAMacro)   {
      customReplaceMethod = aDefaultMethodToReplaceAMacro;  
    }
    
    public void registerObjectsThatCanReplaceMacros(IClassThatCanReplaceMacros[] aObjectsThatCanReplaceMacros) {
      objectsThatCanReplaceMacros = aObjectsThatCanReplaceMacros;
      // Passing null clears the registration, so replaceMacros arguments are used again.
      objectsThatCanReplaceMacrosRegistered = (objectsThatCanReplaceMacros != null);
    }
    
  }
}
