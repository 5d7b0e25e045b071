/*
 * Provides a fixed set of string tokens through static, parameterless accessors, each of which
 * returns the text of its own identifier through nameof. The class keeps no state and the
 * accessors depend on nothing else, so they can be called in any order, any number of times and
 * from any thread.
 */
namespace a
{
    // Hidden strings of the program: each accessor hands back its own name as an opaque token.
    internal static class dq
    {
        /// <summary>
        /// nameof is resolved at compile time, so ayn returns the constant "ayn" on every call
        /// without allocating; renaming the method changes the string that every caller receives.
        /// </summary>
        internal static string ayn() => nameof(ayn);
        internal static string bac() => nameof(bac);
        internal static string baj() => nameof(baj);
        internal static string bax() => nameof(bax);
        internal static string bbx() => nameof(bbx);
        internal static string bby() => nameof(bby);
        internal static string bbz() => nameof(bbz);
        internal static string bca() => nameof(bca);
        internal static string bcb() => nameof(bcb);
        internal static string bcc() => nameof(bcc);
        internal static string bcd() => nameof(bcd);
        internal static string bch() => nameof(bch);
        internal static string bcj() => nameof(bcj);
        internal static string bck() => nameof(bck);
        internal static string bcl() => nameof(bcl);
        internal static string bdl() => nameof(bdl);
        internal static string bhf() => nameof(bhf);
        internal static string bhg() => nameof(bhg);
        internal static string bhh() => nameof(bhh);
        internal static string bhn() => nameof(bhn);
        internal static string bnt() => nameof(bnt);
        internal static string bnz() => nameof(bnz);
        internal static string bon() => nameof(bon);
        /// <summary>
        /// The returned text matches the identifier exactly, including case, so boz yields "boz"
        /// and not "Boz"; any code that compares a result with ordinal, case-sensitive equality
        /// depends on that spelling.
        /// </summary>
        internal static string boz() => nameof(boz);
        internal static string bpb() => nameof(bpb);
        internal static string bpd() => nameof(bpd);
        internal static string bpf() => nameof(bpf);
        internal static string bph() => nameof(bph);
        internal static string bpi() => nameof(bpi);
        internal static string bpk() => nameof(bpk);
        internal static string bpm() => nameof(bpm);
        internal static string bpn() => nameof(bpn);
        internal static string bpo() => nameof(bpo);
        internal static string bpp() => nameof(bpp);
        internal static string bpq() => nameof(bpq);
        internal static string bps() => nameof(bps);
        internal static string bpt() => nameof(bpt);
        internal static string bpu() => nameof(bpu);
        internal static string bpv() => nameof(bpv);
        internal static string bpw() => nameof(bpw);
        internal static string bpx() => nameof(bpx);
        internal static string bpy() => nameof(bpy);
        internal static string bpz() => nameof(bpz);
        internal static string bqa() => nameof(bqa);
        internal static string bqb() => nameof(bqb);
        internal static string bqh() => nameof(bqh);
        /// <summary>
        /// No two accessors can return the same string, because a class cannot hold two
        /// parameterless methods with one name, so every token is unique within the class.
        /// </summary>
        internal static string byd() => nameof(byd);
        internal static string bye() => nameof(bye);
        internal static string byf() => nameof(byf);
        internal static string byg() => nameof(byg);
        internal static string byh() => nameof(byh);
        internal static string byi() => nameof(byi);
        internal static string byj() => nameof(byj);
        internal static string byk() => nameof(byk);
        internal static string byl() => nameof(byl);
        internal static string bym() => nameof(bym);
        internal static string byq() => nameof(byq);
        internal static string byt() => nameof(byt);
        internal static string byw() => nameof(byw);
        internal static string byx() => nameof(byx);
        /// <summary>
        /// A new accessor must pass its own name to nameof; a line copied without renaming that
        /// argument would compile and return another accessor's token.
        /// </summary>
        internal static string byy() => nameof(byy);
    }
}
