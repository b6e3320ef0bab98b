/*
 * Builds an integer-keyed lookup table in which each key is the int returned by tj() on a member
 * of codes, and each value is a new fl holding that member together with an instance kept in a
 * member reached through fo. The single method bbu reads the members of codes one line at a time,
 * computes the key, and then adds the entry. The fo members are state shared across calls: ??=
 * fills one only while it is null, so the first call creates the instances and later calls reuse
 * whatever those members already hold. Each call returns its own new Dictionary, but the values in
 * tables from different calls point at the same fo-held instances. If two keys are equal,
 * Dictionary.Add throws, and the caller gets no table.
 */
using System.Collections.Generic;

internal sealed partial class dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd
{
    /// <summary>
    /// Apart from building and returning the dictionary, the only lasting effect is that fo members
    /// that were null before the call are set during it. Each line evaluates its arguments left to
    /// right. The key expression codes.X.tj() runs first, then the ??= on the fo member, then the
    /// fl constructor, and only then Add. So whatever runs before a throw keeps its effect on the
    /// fo members even though the dictionary is discarded. The method stores nothing about codes,
    /// and holds no reference to the table once it returns.
    /// </summary>
    private static Dictionary<int, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl> bbu(df codes)
    {
        // The table gets 205 Add calls, one on each line through the return. Starting with a
        // capacity of 256 lets the dictionary hold all of them without resizing or rehashing while
        // it is being filled. The number is only a sizing hint: if more lines are added past 256,
        // Dictionary grows on its own and lookups still work. A smaller capacity would only cost
        // extra resizes.
        var table = new Dictionary<int, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl>(256);
        // Worked trace for this line. On the first call, fo.bpd is null, so new(bcw) builds a
        // value, stores it in fo.bpd and passes that same value to the fl constructor, which is
        // stored under codes.afb.tj(). On a second call, fo.bpd is already non-null, so nothing
        // new is built from bcw. The new fl receives the instance created on the first call. If
        // tj() throws here, fo.bpd is left untouched, because the key is evaluated before the ??=
        // expression.
        table.Add(codes.afb.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afb, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpd ??= new(bcw)));
        // Add, unlike the indexer setter, throws ArgumentException when the key already exists.
        // For example, if codes.aiv.tj() returned the same int as codes.afb.tj() on the line
        // above, the call would fail here. By then fo.bmi would already be set, because all
        // arguments are evaluated before Add runs. The exception leaves bbu and the partly filled
        // table is dropped. A later call reuses fo.bpd and fo.bmi rather than rebuilding them.
        table.Add(codes.aiv.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aiv, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmi ??= new(bgf)));
        table.Add(codes.afi.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afi, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmp ??= new(ats)));
        table.Add(codes.ako.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ako, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnv ??= new(bal)));
        table.Add(codes.agu.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agu, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bky ??= new(bau)));
        table.Add(codes.alg.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alg, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpf ??= new(awp)));
        table.Add(codes.amz.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amz, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjz ??= new(ayt)));
        table.Add(codes.ald.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ald, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bim ??= new(ayn)));
        table.Add(codes.aiw.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aiw, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkm ??= new(baj)));
        table.Add(codes.ajn.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajn, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnn ??= new(bae)));
        table.Add(codes.ajb.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajb, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjd ??= new(baf)));
        table.Add(codes.afm.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afm, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkb ??= new(bcd)));
        table.Add(codes.aif.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aif, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpa ??= new(aum)));
        table.Add(codes.amg.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amg, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.boa ??= new(baq)));
        table.Add(codes.aig.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aig, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnf ??= new(bbc)));
        table.Add(codes.aij.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aij, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkh ??= new(atn)));
        table.Add(codes.afy.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afy, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjk ??= new(axh)));
        table.Add(codes.akx.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akx, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjo ??= new(azy)));
        table.Add(codes.amy.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amy, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjq ??= new(axk)));
        table.Add(codes.ahm.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahm, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.boe ??= new(bek)));
        table.Add(codes.ajp.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajp, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmh ??= new(aua)));
        table.Add(codes.agg.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agg, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.boi ??= new(axv)));
        table.Add(codes.alw.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alw, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpu ??= new(ayh)));
        table.Add(codes.aih.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aih, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnd ??= new(aud)));
        table.Add(codes.agl.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agl, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.boy ??= new(bbo)));
        table.Add(codes.ahf.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahf, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bli ??= new(bam)));
        table.Add(codes.akh.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akh, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bof ??= new(bbh)));
        table.Add(codes.afz.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afz, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjt ??= new(att)));
        table.Add(codes.als.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.als, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmc ??= new(avz)));
        table.Add(codes.aim.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aim, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjj ??= new(ayz)));
        table.Add(codes.ahx.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahx, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blp ??= new(awr)));
        table.Add(codes.agy.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agy, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blj ??= new(bgs)));
        table.Add(codes.agz.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agz, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnw ??= new(bcu)));
        table.Add(codes.ajd.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajd, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bol ??= new(azh)));
        table.Add(codes.amt.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amt, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmn ??= new(axl)));
        table.Add(codes.amb.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amb, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpk ??= new(axa)));
        table.Add(codes.agr.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agr, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpb ??= new(bet)));
        table.Add(codes.aki.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aki, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bph ??= new(atu)));
        table.Add(codes.ajo.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajo, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmd ??= new(atz)));
        table.Add(codes.ajk.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajk, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blr ??= new(ayj)));
        table.Add(codes.afc.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afc, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blx ??= new(awy)));
        table.Add(codes.ahj.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahj, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bns ??= new(axz)));
        table.Add(codes.aez.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aez, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bok ??= new(bdk)));
        table.Add(codes.aev.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aev, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bno ??= new(axg)));
        table.Add(codes.agt.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agt, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blq ??= new(avr)));
        table.Add(codes.aka.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aka, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnb ??= new(awf)));
        table.Add(codes.ajy.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajy, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpy ??= new(bgv)));
        table.Add(codes.ahw.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahw, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blk ??= new(bck)));
        table.Add(codes.ahc.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahc, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnh ??= new(baz)));
        table.Add(codes.ags.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ags, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bou ??= new(axj)));
        table.Add(codes.akf.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akf, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmy ??= new(avy)));
        // Each line names its own fo member for the instance it caches. If two lines ever pointed
        // at the same fo member, their entries would share one instance: it would be built by
        // whichever of those lines runs first under ??=, and the constructor argument on the other
        // line would never be used. Adding an entry therefore needs both a member of codes to key
        // on and a fo member of the matching type.
        table.Add(codes.aiy.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aiy, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkp ??= new(bgj)));
        table.Add(codes.agq.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agq, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bir ??= new(bga)));
        table.Add(codes.aiq.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aiq, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnk ??= new(aul)));
        table.Add(codes.ahb.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahb, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjp ??= new(bfd)));
        table.Add(codes.akj.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akj, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkc ??= new(avp)));
        table.Add(codes.agb.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agb, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blv ??= new(bbr)));
        table.Add(codes.ahp.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahp, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnu ??= new(azt)));
        table.Add(codes.ahe.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahe, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkz ??= new(azd)));
        table.Add(codes.amu.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amu, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bot ??= new(azp)));
        table.Add(codes.ajc.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajc, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnl ??= new(bdt)));
        table.Add(codes.age.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.age, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bqe ??= new(bbw)));
        table.Add(codes.aji.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aji, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.biw ??= new(bdb)));
        table.Add(codes.ais.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ais, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bls ??= new(awu)));
        table.Add(codes.alj.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alj, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmk ??= new(auv)));
        table.Add(codes.agi.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agi, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bin ??= new(bfo)));
        table.Add(codes.agp.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agp, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpj ??= new(bdv)));
        table.Add(codes.akk.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akk, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bqd ??= new(bdy)));
        table.Add(codes.ahs.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahs, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkw ??= new(bge)));
        table.Add(codes.aml.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aml, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnq ??= new(bfi)));
        table.Add(codes.ahr.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahr, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.biy ??= new(bba)));
        table.Add(codes.amh.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amh, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bki ??= new(bci)));
        table.Add(codes.alo.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alo, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bln ??= new(bch)));
        table.Add(codes.ahi.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahi, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bqi ??= new(axx)));
        table.Add(codes.alp.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alp, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmf ??= new(bfv)));
        table.Add(codes.afv.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afv, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpr ??= new(auc)));
        table.Add(codes.amc.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amc, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bon ??= new(auw)));
        table.Add(codes.ami.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ami, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bne ??= new(awj)));
        table.Add(codes.ajh.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajh, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkn ??= new(atm)));
        table.Add(codes.alh.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alh, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpg ??= new(bfw)));
        table.Add(codes.ahk.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahk, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpv ??= new(bbe)));
        table.Add(codes.aib.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aib, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blf ??= new(awh)));
        table.Add(codes.alf.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alf, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bqh ??= new(avi)));
        table.Add(codes.amw.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amw, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bod ??= new(bgn)));
        table.Add(codes.alt.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alt, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blg ??= new(bff)));
        table.Add(codes.alx.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alx, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.ble ??= new(azs)));
        table.Add(codes.agx.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agx, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjy ??= new(bbf)));
        table.Add(codes.ahz.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahz, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjb ??= new(bgp)));
        table.Add(codes.aga.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aga, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjs ??= new(awc)));
        table.Add(codes.amq.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amq, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkg ??= new(auu)));
        table.Add(codes.aip.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aip, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.biv ??= new(ayc)));
        table.Add(codes.aho.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aho, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bny ??= new(ayq)));
        table.Add(codes.amx.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amx, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blt ??= new(bav)));
        table.Add(codes.amo.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amo, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bix ??= new(bca)));
        table.Add(codes.ame.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ame, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkd ??= new(bag)));
        table.Add(codes.aky.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aky, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmm ??= new(ayr)));
        table.Add(codes.ama.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ama, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkx ??= new(awk)));
        table.Add(codes.amm.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amm, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bos ??= new(bgi)));
        table.Add(codes.agm.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agm, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blh ??= new(bgg)));
        table.Add(codes.aks.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aks, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blb ??= new(bew)));
        table.Add(codes.agk.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agk, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkj ??= new(bgr)));
        // The position of a line in this sequence does not affect lookups, because the dictionary
        // finds entries by key hash, not by insertion position. Order matters only when a line
        // throws. Every fo member on the lines above the failing one has already been set, and
        // none below it has. That split is what a retry inherits.
        table.Add(codes.akr.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akr, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bqf ??= new(awd)));
        table.Add(codes.akl.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akl, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bji ??= new(bgo)));
        table.Add(codes.afq.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afq, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bqc ??= new(bfk)));
        table.Add(codes.aie.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aie, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bov ??= new(bby)));
        table.Add(codes.aii.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aii, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpx ??= new(bdn)));
        table.Add(codes.afo.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afo, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjc ??= new(bfb)));
        table.Add(codes.ali.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ali, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bog ??= new(bfu)));
        table.Add(codes.ajt.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajt, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bku ??= new(azq)));
        table.Add(codes.air.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.air, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjw ??= new(atp)));
        table.Add(codes.akp.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akp, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bms ??= new(bdu)));
        table.Add(codes.afg.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afg, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnp ??= new(beg)));
        table.Add(codes.amd.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amd, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bqa ??= new(aur)));
        table.Add(codes.agw.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agw, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmz ??= new(bdc)));
        table.Add(codes.akq.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akq, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bly ??= new(bbj)));
        table.Add(codes.ajs.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajs, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpz ??= new(bfj)));
        table.Add(codes.afx.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akr, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bqg ??= new(bes)));
        table.Add(codes.afj.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afj, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blo ??= new(bao)));
        table.Add(codes.afp.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afp, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmr ??= new(bcj)));
        table.Add(codes.ajf.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajf, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bka ??= new(aux)));
        table.Add(codes.alu.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alu, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmv ??= new(avh)));
        table.Add(codes.amr.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amr, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkf ??= new(avj)));
        table.Add(codes.alz.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alz, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpm ??= new(avv)));
        table.Add(codes.akt.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akt, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bng ??= new(bdz)));
        table.Add(codes.alq.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alq, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bio ??= new(awg)));
        table.Add(codes.agd.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agd, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkk ??= new(bdd)));
        table.Add(codes.agn.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agn, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bor ??= new(bbz)));
        table.Add(codes.aha.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aha, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpt ??= new(bcg)));
        table.Add(codes.alv.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alv, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bni ??= new(bco)));
        table.Add(codes.afu.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afu, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpw ??= new(bfy)));
        table.Add(codes.ait.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ait, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkt ??= new(bar)));
        table.Add(codes.ala.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ala, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpn ??= new(bcn)));
        table.Add(codes.afh.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afh, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bko ??= new(bad)));
        table.Add(codes.ajz.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajz, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmj ??= new(bfc)));
        table.Add(codes.alm.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alm, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bip ??= new(ayb)));
        table.Add(codes.ajl.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajl, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnx ??= new(bak)));
        table.Add(codes.agh.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agh, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmq ??= new(axd)));
        table.Add(codes.ahn.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahn, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blm ??= new(awi)));
        table.Add(codes.aiz.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aiz, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkr ??= new(awt)));
        table.Add(codes.ahd.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahd, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bow ??= new(bbv)));
        table.Add(codes.amp.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amp, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blw ??= new(aty)));
        // tj() is called fresh on each member every time bbu runs, and the result is not
        // remembered anywhere here. If tj() can return a different int for the same member on
        // different calls, two tables from separate calls can file that member under different
        // keys. A lookup with a key computed earlier could then miss in a newer table.
        table.Add(codes.afn.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afn, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjx ??= new(ave)));
        table.Add(codes.ajx.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajx, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.box ??= new(axy)));
        table.Add(codes.aku.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aku, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnc ??= new(auy)));
        table.Add(codes.aje.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aje, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnz ??= new(baw)));
        table.Add(codes.amf.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amf, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpc ??= new(auz)));
        table.Add(codes.ale.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ale, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmw ??= new(bfg)));
        table.Add(codes.akc.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akc, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnm ??= new(bgk)));
        table.Add(codes.amn.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amn, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkv ??= new(aus)));
        table.Add(codes.alk.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alk, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkq ??= new(bcp)));
        table.Add(codes.aia.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aia, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmt ??= new(axm)));
        // A new fl is constructed for every line on every call, even when the fo member it
        // receives already existed. Per-call values are therefore fresh objects, and only the
        // second constructor argument is carried over between calls. Changes made through the
        // fo-held instance are visible from every table that shares it. Changes to a table itself,
        // such as adding or removing keys, stay within that table.
        table.Add(codes.aff.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aff, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bla ??= new(bfx)));
        table.Add(codes.amv.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amv, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpo ??= new(atx)));
        table.Add(codes.akm.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akm, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.boz ??= new(avu)));
        table.Add(codes.ahq.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahq, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bma ??= new(bfn)));
        table.Add(codes.agf.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agf, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpe ??= new(avl)));
        table.Add(codes.ake.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ake, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blc ??= new(auf)));
        table.Add(codes.ahu.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahu, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnj ??= new(bdg)));
        table.Add(codes.ahh.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahh, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bju ??= new(azm)));
        table.Add(codes.afe.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afe, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bis ??= new(azg)));
        table.Add(codes.aix.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aix, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bke ??= new(azb)));
        table.Add(codes.alc.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alc, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.boj ??= new(bbg)));
        table.Add(codes.ahl.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahl, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bld ??= new(auq)));
        table.Add(codes.afl.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afl, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bkl ??= new(azk)));
        table.Add(codes.ago.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ago, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjl ??= new(bfz)));
        table.Add(codes.all.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.all, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjg ??= new(bhc)));
        table.Add(codes.aey.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aey, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bks ??= new(awo)));
        table.Add(codes.ajg.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajg, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmu ??= new(aze)));
        table.Add(codes.ams.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ams, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmg ??= new(aui)));
        table.Add(codes.aja.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aja, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.biu ??= new(bab)));
        table.Add(codes.aht.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aht, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjh ??= new(azu)));
        table.Add(codes.aio.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aio, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bit ??= new(bfr)));
        table.Add(codes.ajq.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajq, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blu ??= new(atj)));
        table.Add(codes.agv.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agv, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bps ??= new(azl)));
        table.Add(codes.ajr.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajr, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bja ??= new(ayl)));
        table.Add(codes.ahv.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahv, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjf ??= new(axi)));
        table.Add(codes.amj.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amj, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmo ??= new(bcl)));
        table.Add(codes.akn.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akn, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpq ??= new(auk)));
        table.Add(codes.akv.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akv, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpi ??= new(bdx)));
        table.Add(codes.anc.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.anc, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.boc ??= new(bdw)));
        table.Add(codes.ajm.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajm, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmb ??= new(awx)));
        table.Add(codes.alb.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.alb, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bml ??= new(bbx)));
        table.Add(codes.akw.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akw, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjr ??= new(bcy)));
        table.Add(codes.aly.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aly, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.boh ??= new(bcr)));
        table.Add(codes.agc.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agc, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnr ??= new(bdh)));
        table.Add(codes.agj.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.agj, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.biz ??= new(bbm)));
        table.Add(codes.aid.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aid, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.boo ??= new(avg)));
        table.Add(codes.amk.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.amk, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bob ??= new(bex)));
        table.Add(codes.ajv.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajv, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bje ??= new(awv)));
        table.Add(codes.akd.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akd, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjm ??= new(bbb)));
        table.Add(codes.akz.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.akz, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bme ??= new(aue)));
        // Removing a line removes its key from every table built afterwards, and bbu then no
        // longer sets the matching fo member. Lookups for that key must then handle a miss, for
        // example by using TryGetValue instead of the indexer, which throws KeyNotFoundException
        // when the key is absent.
        table.Add(codes.anb.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.anb, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bna ??= new(axr)));
        table.Add(codes.aew.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aew, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bop ??= new(bef)));
        table.Add(codes.aex.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aex, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bnt ??= new(beb)));
        table.Add(codes.afw.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afw, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjv ??= new(avm)));
        table.Add(codes.aik.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aik, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpl ??= new(bgc)));
        table.Add(codes.ahy.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ahy, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bjn ??= new(bct)));
        table.Add(codes.afs.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afs, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.boq ??= new(axp)));
        table.Add(codes.aic.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aic, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bpp ??= new(bdl)));
        table.Add(codes.ajw.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.ajw, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.blz ??= new(bez)));
        table.Add(codes.afk.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afk, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bmx ??= new(bdq)));
        table.Add(codes.afa.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afa, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bom ??= new(avk)));
        table.Add(codes.afd.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.afd, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.biq ??= new(azz)));
        table.Add(codes.aiu.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aiu, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bll ??= new(bdp)));
        // This is the last entry. Once this Add succeeds, the table holds one entry per line, all
        // with distinct keys, since any repeat would have thrown before reaching the return.
        table.Add(codes.aju.tj(), new dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fl(codes.aju, dje_qMAPHQKC9NSYWQP2U95JXPWT79KLXX8NWDVAP2R74USBKAX5R3L4A_ejd.fo.bqb ??= new(axo)));
        // The caller receives the only reference to this dictionary, because bbu keeps no field
        // pointing at it. A later call builds and returns a separate table rather than this one.
        return table;
    }
}
