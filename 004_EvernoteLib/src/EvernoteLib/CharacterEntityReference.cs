/*
 * Replaces named HTML character entity references in a string with the equivalent numeric
 * references, so "&copy;" becomes "&#169;". A static constructor fills a case-sensitive
 * name-to-reference table and then builds one regular expression from all its names.
 * ResolveCharacterEntityReferences runs that expression over the input and looks each match up in
 * the same table. Names not in the table, among them amp, lt, gt, quot and apos, are left as they
 * are, and so are references that are already numeric.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvernoteLib {
    /// <summary>
    /// Has only static members; the type initializer runs once, before the first call, so the table
    /// and the matcher are ready by then and are not written again afterwards.
    /// </summary>
    class CharacterEntityReference {
        #region privates

        /// <summary>
        /// Maps an entity name without the "&amp;" and ";" to its numeric reference, including both
        /// delimiters. Names are case-sensitive, as in HTML: "Agrave" and "agrave" are two keys.
        /// </summary>
        private static readonly Dictionary<string, string> _characterEntityReferences;
        /// <summary>
        /// Pattern of the form "&amp;(name1|name2|...);" with the bare name in group 1, which is
        /// the key used to look up the replacement. Matching is case-sensitive like the table, so
        /// "&amp;COPY;" is not matched.
        /// </summary>
        private static readonly Regex _matcher;

        /// <summary>
        /// The table must be complete before the regex is built, because the pattern is made from
        /// its keys; an entry added after that point would sit in the table but never be matched.
        /// </summary>
        static CharacterEntityReference() {
            _characterEntityReferences = new Dictionary<string, string>(StringComparer.Ordinal);
            // The entries from nbsp to yuml cover the codes 160 through 255 in order, one name per
            // code.
            _characterEntityReferences["nbsp"] = "&#160;";
            _characterEntityReferences["iexcl"] = "&#161;";
            _characterEntityReferences["cent"] = "&#162;";
            _characterEntityReferences["pound"] = "&#163;";
            _characterEntityReferences["curren"] = "&#164;";
            _characterEntityReferences["yen"] = "&#165;";
            _characterEntityReferences["brvbar"] = "&#166;";
            _characterEntityReferences["sect"] = "&#167;";
            _characterEntityReferences["uml"] = "&#168;";
            _characterEntityReferences["copy"] = "&#169;";
            _characterEntityReferences["ordf"] = "&#170;";
            _characterEntityReferences["laquo"] = "&#171;";
            _characterEntityReferences["not"] = "&#172;";
            _characterEntityReferences["shy"] = "&#173;";
            _characterEntityReferences["reg"] = "&#174;";
            _characterEntityReferences["macr"] = "&#175;";
            _characterEntityReferences["deg"] = "&#176;";
            _characterEntityReferences["plusmn"] = "&#177;";
            _characterEntityReferences["sup2"] = "&#178;";
            _characterEntityReferences["sup3"] = "&#179;";
            _characterEntityReferences["acute"] = "&#180;";
            _characterEntityReferences["micro"] = "&#181;";
            _characterEntityReferences["para"] = "&#182;";
            _characterEntityReferences["middot"] = "&#183;";
            _characterEntityReferences["cedil"] = "&#184;";
            _characterEntityReferences["sup1"] = "&#185;";
            _characterEntityReferences["ordm"] = "&#186;";
            _characterEntityReferences["raquo"] = "&#187;";
            _characterEntityReferences["frac14"] = "&#188;";
            _characterEntityReferences["frac12"] = "&#189;";
            _characterEntityReferences["frac34"] = "&#190;";
            _characterEntityReferences["iquest"] = "&#191;";
            // Capital Latin letters; times (215) sits between Ouml and Oslash because the codes in
            // this block run without gaps.
            _characterEntityReferences["Agrave"] = "&#192;";
            _characterEntityReferences["Aacute"] = "&#193;";
            _characterEntityReferences["Acirc"] = "&#194;";
            _characterEntityReferences["Atilde"] = "&#195;";
            _characterEntityReferences["Auml"] = "&#196;";
            _characterEntityReferences["Aring"] = "&#197;";
            _characterEntityReferences["AElig"] = "&#198;";
            _characterEntityReferences["Ccedil"] = "&#199;";
            _characterEntityReferences["Egrave"] = "&#200;";
            _characterEntityReferences["Eacute"] = "&#201;";
            _characterEntityReferences["Ecirc"] = "&#202;";
            _characterEntityReferences["Euml"] = "&#203;";
            _characterEntityReferences["Igrave"] = "&#204;";
            _characterEntityReferences["Iacute"] = "&#205;";
            _characterEntityReferences["Icirc"] = "&#206;";
            _characterEntityReferences["Iuml"] = "&#207;";
            _characterEntityReferences["ETH"] = "&#208;";
            _characterEntityReferences["Ntilde"] = "&#209;";
            _characterEntityReferences["Ograve"] = "&#210;";
            _characterEntityReferences["Oacute"] = "&#211;";
            _characterEntityReferences["Ocirc"] = "&#212;";
            _characterEntityReferences["Otilde"] = "&#213;";
            _characterEntityReferences["Ouml"] = "&#214;";
            _characterEntityReferences["times"] = "&#215;";
            _characterEntityReferences["Oslash"] = "&#216;";
            _characterEntityReferences["Ugrave"] = "&#217;";
            _characterEntityReferences["Uacute"] = "&#218;";
            _characterEntityReferences["Ucirc"] = "&#219;";
            _characterEntityReferences["Uuml"] = "&#220;";
            _characterEntityReferences["Yacute"] = "&#221;";
            _characterEntityReferences["THORN"] = "&#222;";
            _characterEntityReferences["szlig"] = "&#223;";
            // Lower-case letters follow at 224 to 255, 32 above the capital forms, for example
            // Agrave 192 and agrave 224, Ntilde 209 and ntilde 241.
            _characterEntityReferences["agrave"] = "&#224;";
            _characterEntityReferences["aacute"] = "&#225;";
            _characterEntityReferences["acirc"] = "&#226;";
            _characterEntityReferences["atilde"] = "&#227;";
            _characterEntityReferences["auml"] = "&#228;";
            _characterEntityReferences["aring"] = "&#229;";
            _characterEntityReferences["aelig"] = "&#230;";
            _characterEntityReferences["ccedil"] = "&#231;";
            _characterEntityReferences["egrave"] = "&#232;";
            _characterEntityReferences["eacute"] = "&#233;";
            _characterEntityReferences["ecirc"] = "&#234;";
            _characterEntityReferences["euml"] = "&#235;";
            _characterEntityReferences["igrave"] = "&#236;";
            _characterEntityReferences["iacute"] = "&#237;";
            _characterEntityReferences["icirc"] = "&#238;";
            _characterEntityReferences["iuml"] = "&#239;";
            _characterEntityReferences["eth"] = "&#240;";
            _characterEntityReferences["ntilde"] = "&#241;";
            _characterEntityReferences["ograve"] = "&#242;";
            _characterEntityReferences["oacute"] = "&#243;";
            _characterEntityReferences["ocirc"] = "&#244;";
            _characterEntityReferences["otilde"] = "&#245;";
            _characterEntityReferences["ouml"] = "&#246;";
            _characterEntityReferences["divide"] = "&#247;";
            _characterEntityReferences["oslash"] = "&#248;";
            _characterEntityReferences["ugrave"] = "&#249;";
            _characterEntityReferences["uacute"] = "&#250;";
            _characterEntityReferences["ucirc"] = "&#251;";
            _characterEntityReferences["uuml"] = "&#252;";
            _characterEntityReferences["yacute"] = "&#253;";
            _characterEntityReferences["thorn"] = "&#254;";
            _characterEntityReferences["yuml"] = "&#255;";
            // From here the codes leave the 160 to 255 block; fnof stands alone at 402.
            _characterEntityReferences["fnof"] = "&#402;";
            // Greek capitals, 913 to 937.
            _characterEntityReferences["Alpha"] = "&#913;";
            _characterEntityReferences["Beta"] = "&#914;";
            _characterEntityReferences["Gamma"] = "&#915;";
            _characterEntityReferences["Delta"] = "&#916;";
            _characterEntityReferences["Epsilon"] = "&#917;";
            _characterEntityReferences["Zeta"] = "&#918;";
            _characterEntityReferences["Eta"] = "&#919;";
            _characterEntityReferences["Theta"] = "&#920;";
            _characterEntityReferences["Iota"] = "&#921;";
            _characterEntityReferences["Kappa"] = "&#922;";
            _characterEntityReferences["Lambda"] = "&#923;";
            _characterEntityReferences["Mu"] = "&#924;";
            _characterEntityReferences["Nu"] = "&#925;";
            _characterEntityReferences["Xi"] = "&#926;";
            _characterEntityReferences["Omicron"] = "&#927;";
            _characterEntityReferences["Pi"] = "&#928;";
            _characterEntityReferences["Rho"] = "&#929;";
            _characterEntityReferences["Sigma"] = "&#931;";
            _characterEntityReferences["Tau"] = "&#932;";
            _characterEntityReferences["Upsilon"] = "&#933;";
            _characterEntityReferences["Phi"] = "&#934;";
            _characterEntityReferences["Chi"] = "&#935;";
            _characterEntityReferences["Psi"] = "&#936;";
            _characterEntityReferences["Omega"] = "&#937;";
            // Greek lower case, 945 to 969, again 32 above the capitals, as with Alpha 913 and
            // alpha 945; sigmaf has no capital entry in this table.
            _characterEntityReferences["alpha"] = "&#945;";
            _characterEntityReferences["beta"] = "&#946;";
            _characterEntityReferences["gamma"] = "&#947;";
            _characterEntityReferences["delta"] = "&#948;";
            _characterEntityReferences["epsilon"] = "&#949;";
            _characterEntityReferences["zeta"] = "&#950;";
            _characterEntityReferences["eta"] = "&#951;";
            _characterEntityReferences["theta"] = "&#952;";
            _characterEntityReferences["iota"] = "&#953;";
            _characterEntityReferences["kappa"] = "&#954;";
            _characterEntityReferences["lambda"] = "&#955;";
            _characterEntityReferences["mu"] = "&#956;";
            _characterEntityReferences["nu"] = "&#957;";
            _characterEntityReferences["xi"] = "&#958;";
            _characterEntityReferences["omicron"] = "&#959;";
            _characterEntityReferences["pi"] = "&#960;";
            _characterEntityReferences["rho"] = "&#961;";
            _characterEntityReferences["sigmaf"] = "&#962;";
            _characterEntityReferences["sigma"] = "&#963;";
            _characterEntityReferences["tau"] = "&#964;";
            _characterEntityReferences["upsilon"] = "&#965;";
            _characterEntityReferences["phi"] = "&#966;";
            _characterEntityReferences["chi"] = "&#967;";
            _characterEntityReferences["psi"] = "&#968;";
            _characterEntityReferences["omega"] = "&#969;";
            // Three further Greek symbol forms: thetasym, upsih and piv.
            _characterEntityReferences["thetasym"] = "&#977;";
            _characterEntityReferences["upsih"] = "&#978;";
            _characterEntityReferences["piv"] = "&#982;";
            // Punctuation and letter-like symbols from 8226 to 8501. The order of entries has no
            // effect on lookups, so weierp 8472 coming before image 8465 changes nothing.
            _characterEntityReferences["bull"] = "&#8226;";
            _characterEntityReferences["hellip"] = "&#8230;";
            _characterEntityReferences["prime"] = "&#8242;";
            _characterEntityReferences["Prime"] = "&#8243;";
            _characterEntityReferences["oline"] = "&#8254;";
            _characterEntityReferences["frasl"] = "&#8260;";
            _characterEntityReferences["weierp"] = "&#8472;";
            _characterEntityReferences["image"] = "&#8465;";
            _characterEntityReferences["real"] = "&#8476;";
            _characterEntityReferences["trade"] = "&#8482;";
            _characterEntityReferences["alefsym"] = "&#8501;";
            // Single arrows 8592 to 8629, then double arrows 8656 to 8660; names such as "larr"
            // and "lArr" differ only in case and are separate keys.
            _characterEntityReferences["larr"] = "&#8592;";
            _characterEntityReferences["uarr"] = "&#8593;";
            _characterEntityReferences["rarr"] = "&#8594;";
            _characterEntityReferences["darr"] = "&#8595;";
            _characterEntityReferences["harr"] = "&#8596;";
            _characterEntityReferences["crarr"] = "&#8629;";
            _characterEntityReferences["lArr"] = "&#8656;";
            _characterEntityReferences["uArr"] = "&#8657;";
            _characterEntityReferences["rArr"] = "&#8658;";
            _characterEntityReferences["dArr"] = "&#8659;";
            _characterEntityReferences["hArr"] = "&#8660;";
            // Mathematical operators, 8704 to 8901.
            _characterEntityReferences["forall"] = "&#8704;";
            _characterEntityReferences["part"] = "&#8706;";
            _characterEntityReferences["exist"] = "&#8707;";
            _characterEntityReferences["empty"] = "&#8709;";
            _characterEntityReferences["nabla"] = "&#8711;";
            _characterEntityReferences["isin"] = "&#8712;";
            _characterEntityReferences["notin"] = "&#8713;";
            _characterEntityReferences["ni"] = "&#8715;";
            _characterEntityReferences["prod"] = "&#8719;";
            _characterEntityReferences["sum"] = "&#8721;";
            _characterEntityReferences["minus"] = "&#8722;";
            _characterEntityReferences["lowast"] = "&#8727;";
            _characterEntityReferences["radic"] = "&#8730;";
            _characterEntityReferences["prop"] = "&#8733;";
            _characterEntityReferences["infin"] = "&#8734;";
            _characterEntityReferences["ang"] = "&#8736;";
            _characterEntityReferences["and"] = "&#8743;";
            _characterEntityReferences["or"] = "&#8744;";
            _characterEntityReferences["cap"] = "&#8745;";
            _characterEntityReferences["cup"] = "&#8746;";
            _characterEntityReferences["int"] = "&#8747;";
            _characterEntityReferences["there4"] = "&#8756;";
            _characterEntityReferences["sim"] = "&#8764;";
            _characterEntityReferences["cong"] = "&#8773;";
            _characterEntityReferences["asymp"] = "&#8776;";
            _characterEntityReferences["ne"] = "&#8800;";
            _characterEntityReferences["equiv"] = "&#8801;";
            _characterEntityReferences["le"] = "&#8804;";
            _characterEntityReferences["ge"] = "&#8805;";
            _characterEntityReferences["sub"] = "&#8834;";
            _characterEntityReferences["sup"] = "&#8835;";
            _characterEntityReferences["nsub"] = "&#8836;";
            _characterEntityReferences["sube"] = "&#8838;";
            _characterEntityReferences["supe"] = "&#8839;";
            _characterEntityReferences["oplus"] = "&#8853;";
            _characterEntityReferences["otimes"] = "&#8855;";
            _characterEntityReferences["perp"] = "&#8869;";
            _characterEntityReferences["sdot"] = "&#8901;";
            // Ceiling, floor and angle-bracket pairs, 8968 to 9002.
            _characterEntityReferences["lceil"] = "&#8968;";
            _characterEntityReferences["rceil"] = "&#8969;";
            _characterEntityReferences["lfloor"] = "&#8970;";
            _characterEntityReferences["rfloor"] = "&#8971;";
            _characterEntityReferences["lang"] = "&#9001;";
            _characterEntityReferences["rang"] = "&#9002;";
            // loz at 9674 and the four card suits at 9824 to 9830.
            _characterEntityReferences["loz"] = "&#9674;";
            _characterEntityReferences["spades"] = "&#9824;";
            _characterEntityReferences["clubs"] = "&#9827;";
            _characterEntityReferences["hearts"] = "&#9829;";
            _characterEntityReferences["diams"] = "&#9830;";
            // The remaining entries, 338 to 8364, hold ligatures and carons, spacing modifiers,
            // spaces, zero-width and direction marks, dashes, quotes, daggers and the euro; with
            // them the table holds 248 names.
            _characterEntityReferences["OElig"] = "&#338;";
            _characterEntityReferences["oelig"] = "&#339;";
            _characterEntityReferences["Scaron"] = "&#352;";
            _characterEntityReferences["scaron"] = "&#353;";
            _characterEntityReferences["Yuml"] = "&#376;";
            _characterEntityReferences["circ"] = "&#710;";
            _characterEntityReferences["tilde"] = "&#732;";
            _characterEntityReferences["ensp"] = "&#8194;";
            _characterEntityReferences["emsp"] = "&#8195;";
            _characterEntityReferences["thinsp"] = "&#8201;";
            _characterEntityReferences["zwnj"] = "&#8204;";
            _characterEntityReferences["zwj"] = "&#8205;";
            _characterEntityReferences["lrm"] = "&#8206;";
            _characterEntityReferences["rlm"] = "&#8207;";
            _characterEntityReferences["ndash"] = "&#8211;";
            _characterEntityReferences["mdash"] = "&#8212;";
            _characterEntityReferences["lsquo"] = "&#8216;";
            _characterEntityReferences["rsquo"] = "&#8217;";
            _characterEntityReferences["sbquo"] = "&#8218;";
            _characterEntityReferences["ldquo"] = "&#8220;";
            _characterEntityReferences["rdquo"] = "&#8221;";
            _characterEntityReferences["bdquo"] = "&#8222;";
            _characterEntityReferences["dagger"] = "&#8224;";
            _characterEntityReferences["Dagger"] = "&#8225;";
            _characterEntityReferences["permil"] = "&#8240;";
            _characterEntityReferences["lsaquo"] = "&#8249;";
            _characterEntityReferences["rsaquo"] = "&#8250;";
            _characterEntityReferences["euro"] = "&#8364;";

            // Keys are letters and digits only, so they go into the pattern without escaping. The
            // required trailing ";" makes the engine backtrack past shorter names. For example, in
            // "&notin;" the alternative "not" fails at "i", and "notin" then matches.
            _matcher = new Regex("&(" + string.Join("|", _characterEntityReferences.Keys.ToArray()) + ");");
        }

        #endregion // privates

        #region publics

        /// <summary>
        /// Returns a new string in which every "&amp;name;" whose name is a table key is replaced
        /// by its numeric reference; everything else, including "&amp;name" without the semicolon,
        /// is copied unchanged. Example: "a&amp;nbsp;&amp;amp;b" gives "a&amp;#160;&amp;amp;b". A
        /// null argument makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        public static string ResolveCharacterEntityReferences(string html) {
            // The dictionary lookup cannot miss: group 1 can only match one of the keys the
            // pattern was built from, and both the pattern and the dictionary compare
            // case-sensitively.
            return _matcher.Replace(html, m => _characterEntityReferences[m.Groups[1].Value]);
        }
        #endregion // publics
    }
}
