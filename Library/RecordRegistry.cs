/*
 * Builds, from one TableSource, an int-keyed lookup table of 205 Bucket entries. Each key is the
 * lb() result of a source member, and each Bucket takes a source member plus a Template kept in a
 * static ReferenceHolder field. A field is filled here only while it is still null, so a Template
 * already stored there is handed out again. The dictionary and its Buckets are new on every call,
 * while the templates are shared by every table built after their field was set. The method reads
 * no instance state, so calls need no particular order.
 */
using System.Collections.Generic;

internal sealed partial class RecordRegistry
{
    /// <summary>
    /// Everything it needs comes from source; the only lasting effect here is on the
    /// ReferenceHolder fields. Dictionary.Add throws ArgumentException on a repeated key, so the
    /// lb() results of all members read here must differ. One clash ends the build and returns no
    /// table, yet templates stored by the lines before the clash stay in their fields. If source is
    /// a null reference, the first member access on the next lines fails before any template is
    /// made.
    /// </summary>
    private static Dictionary<int, Bucket> BuildTable(TableSource source)
    {
        // Capacity 256 covers the 205 entries added below, so the table is sized once and does not
        // grow while filling. At least 51 more lines could be added before any resize. The
        // capacity affects only allocation, not which keys are accepted.
        var dictionary = new Dictionary<int, Bucket>(256);
        // C# evaluates arguments left to right, so source.abq.lb() is computed before the Bucket
        // and its template. On a call that finds ReferenceHolder.bxy null, the parenthesized
        // assignment stores a new Template(bhq). Because an assignment is an expression, it yields
        // that same object, and the object goes into the Bucket. When bxy is already set, the
        // right side of ?? is skipped and the stored Template is passed again. The table now holds
        // 1 entry.
        dictionary.Add(source.abq.lb(), new Bucket(source.abq, ReferenceHolder.bxy ?? (ReferenceHolder.bxy = new Template(bhq))));
        // The same pattern uses bvx and bju. The static field, not the call, keeps the Template.
        // Two dictionaries from two calls therefore hold different Bucket objects under the key
        // source.ahl.lb() but the very same Template instance, so any state held in that Template
        // is seen through both tables.
        dictionary.Add(source.ahl.lb(), new Bucket(source.ahl, ReferenceHolder.bvx ?? (ReferenceHolder.bvx = new Template(bju))));
        dictionary.Add(source.aih.lb(), new Bucket(source.aih, ReferenceHolder.bsh ?? (ReferenceHolder.bsh = new Template(bfr))));
        dictionary.Add(source.abw.lb(), new Bucket(source.abw, ReferenceHolder.bza ?? (ReferenceHolder.bza = new Template(bdw))));
        dictionary.Add(source.aef.lb(), new Bucket(source.aef, ReferenceHolder.bxt ?? (ReferenceHolder.bxt = new Template(bee))));
        dictionary.Add(source.ael.lb(), new Bucket(source.ael, ReferenceHolder.byr ?? (ReferenceHolder.byr = new Template(bgy))));
        dictionary.Add(source.adj.lb(), new Bucket(source.adj, ReferenceHolder.bzl ?? (ReferenceHolder.bzl = new Template(bji))));
        dictionary.Add(source.ahq.lb(), new Bucket(source.ahq, ReferenceHolder.bwg ?? (ReferenceHolder.bwg = new Template(bod))));
        dictionary.Add(source.aba.lb(), new Bucket(source.aba, ReferenceHolder.bwo ?? (ReferenceHolder.bwo = new Template(bmr))));
        dictionary.Add(source.aai.lb(), new Bucket(source.aai, ReferenceHolder.bxk ?? (ReferenceHolder.bxk = new Template(bgv))));
        dictionary.Add(source.ain.lb(), new Bucket(source.ain, ReferenceHolder.bxs ?? (ReferenceHolder.bxs = new Template(bpt))));
        // Changing the constructor argument on a line like this one, say from bkd to another
        // member, takes effect only while ReferenceHolder.bvs is still null. Once an earlier call
        // in the same process has stored a template there, ?? returns the old one and the new
        // argument is never wrapped.
        dictionary.Add(source.afm.lb(), new Bucket(source.afm, ReferenceHolder.bvs ?? (ReferenceHolder.bvs = new Template(bkd))));
        dictionary.Add(source.ahw.lb(), new Bucket(source.ahw, ReferenceHolder.bzk ?? (ReferenceHolder.bzk = new Template(bcw))));
        dictionary.Add(source.abh.lb(), new Bucket(source.abh, ReferenceHolder.bvi ?? (ReferenceHolder.bvi = new Template(bqe))));
        dictionary.Add(source.acf.lb(), new Bucket(source.acf, ReferenceHolder.btt ?? (ReferenceHolder.btt = new Template(bin))));
        dictionary.Add(source.aby.lb(), new Bucket(source.aby, ReferenceHolder.bvn ?? (ReferenceHolder.bvn = new Template(bhu))));
        dictionary.Add(source.abl.lb(), new Bucket(source.abl, ReferenceHolder.bsx ?? (ReferenceHolder.bsx = new Template(bku))));
        dictionary.Add(source.afo.lb(), new Bucket(source.afo, ReferenceHolder.bwt ?? (ReferenceHolder.bwt = new Template(bnv))));
        dictionary.Add(source.ahn.lb(), new Bucket(source.ahn, ReferenceHolder.byn ?? (ReferenceHolder.byn = new Template(bhf))));
        dictionary.Add(source.aax.lb(), new Bucket(source.aax, ReferenceHolder.bxa ?? (ReferenceHolder.bxa = new Template(bgh))));
        dictionary.Add(source.agv.lb(), new Bucket(source.agv, ReferenceHolder.bvg ?? (ReferenceHolder.bvg = new Template(bmx))));
        dictionary.Add(source.ada.lb(), new Bucket(source.ada, ReferenceHolder.bxd ?? (ReferenceHolder.bxd = new Template(bmm))));
        dictionary.Add(source.afl.lb(), new Bucket(source.afl, ReferenceHolder.btj ?? (ReferenceHolder.btj = new Template(boo))));
        dictionary.Add(source.abo.lb(), new Bucket(source.abo, ReferenceHolder.buz ?? (ReferenceHolder.buz = new Template(biw))));
        dictionary.Add(source.ahv.lb(), new Bucket(source.ahv, ReferenceHolder.bvy ?? (ReferenceHolder.bvy = new Template(bdn))));
        dictionary.Add(source.acq.lb(), new Bucket(source.acq, ReferenceHolder.btk ?? (ReferenceHolder.btk = new Template(bhs))));
        dictionary.Add(source.ahz.lb(), new Bucket(source.ahz, ReferenceHolder.bxn ?? (ReferenceHolder.bxn = new Template(bjm))));
        dictionary.Add(source.abk.lb(), new Bucket(source.abk, ReferenceHolder.brx ?? (ReferenceHolder.brx = new Template(bob))));
        dictionary.Add(source.aam.lb(), new Bucket(source.aam, ReferenceHolder.bwc ?? (ReferenceHolder.bwc = new Template(bif))));
        dictionary.Add(source.afd.lb(), new Bucket(source.afd, ReferenceHolder.bsc ?? (ReferenceHolder.bsc = new Template(blm))));
        dictionary.Add(source.aaw.lb(), new Bucket(source.aaw, ReferenceHolder.bys ?? (ReferenceHolder.bys = new Template(bpd))));
        // Running totals: this line brings the table to 32 entries, provided every key so far was
        // new.
        dictionary.Add(source.aer.lb(), new Bucket(source.aer, ReferenceHolder.bwh ?? (ReferenceHolder.bwh = new Template(bht))));
        dictionary.Add(source.ahk.lb(), new Bucket(source.ahk, ReferenceHolder.byv ?? (ReferenceHolder.byv = new Template(bmv))));
        dictionary.Add(source.ahu.lb(), new Bucket(source.ahu, ReferenceHolder.btv ?? (ReferenceHolder.btv = new Template(bjv))));
        dictionary.Add(source.aaz.lb(), new Bucket(source.aaz, ReferenceHolder.buh ?? (ReferenceHolder.buh = new Template(bhx))));
        dictionary.Add(source.aao.lb(), new Bucket(source.aao, ReferenceHolder.buv ?? (ReferenceHolder.buv = new Template(bia))));
        dictionary.Add(source.aas.lb(), new Bucket(source.aas, ReferenceHolder.bwe ?? (ReferenceHolder.bwe = new Template(bdj))));
        dictionary.Add(source.ahs.lb(), new Bucket(source.ahs, ReferenceHolder.bsq ?? (ReferenceHolder.bsq = new Template(bjk))));
        dictionary.Add(source.acb.lb(), new Bucket(source.acb, ReferenceHolder.bui ?? (ReferenceHolder.bui = new Template(bnc))));
        dictionary.Add(source.abx.lb(), new Bucket(source.abx, ReferenceHolder.bxc ?? (ReferenceHolder.bxc = new Template(bfz))));
        dictionary.Add(source.aeb.lb(), new Bucket(source.aeb, ReferenceHolder.bxm ?? (ReferenceHolder.bxm = new Template(bml))));
        dictionary.Add(source.acg.lb(), new Bucket(source.acg, ReferenceHolder.buc ?? (ReferenceHolder.buc = new Template(bna))));
        dictionary.Add(source.aar.lb(), new Bucket(source.aar, ReferenceHolder.bue ?? (ReferenceHolder.bue = new Template(boc))));
        dictionary.Add(source.aed.lb(), new Bucket(source.aed, ReferenceHolder.bwu ?? (ReferenceHolder.bwu = new Template(bmy))));
        dictionary.Add(source.ack.lb(), new Bucket(source.ack, ReferenceHolder.bvb ?? (ReferenceHolder.bvb = new Template(bpk))));
        dictionary.Add(source.aio.lb(), new Bucket(source.aio, ReferenceHolder.bxw ?? (ReferenceHolder.bxw = new Template(bkb))));
        dictionary.Add(source.afq.lb(), new Bucket(source.afq, ReferenceHolder.bvj ?? (ReferenceHolder.bvj = new Template(bib))));
        dictionary.Add(source.abr.lb(), new Bucket(source.abr, ReferenceHolder.bsn ?? (ReferenceHolder.bsn = new Template(bou))));
        dictionary.Add(source.acp.lb(), new Bucket(source.acp, ReferenceHolder.bxg ?? (ReferenceHolder.bxg = new Template(bed))));
        dictionary.Add(source.aat.lb(), new Bucket(source.aat, ReferenceHolder.btw ?? (ReferenceHolder.btw = new Template(bgm))));
        dictionary.Add(source.abp.lb(), new Bucket(source.abp, ReferenceHolder.bud ?? (ReferenceHolder.bud = new Template(bpz))));
        dictionary.Add(source.aez.lb(), new Bucket(source.aez, ReferenceHolder.byg ?? (ReferenceHolder.byg = new Template(bdl))));
        dictionary.Add(source.ahd.lb(), new Bucket(source.ahd, ReferenceHolder.bsu ?? (ReferenceHolder.bsu = new Template(bqa))));
        dictionary.Add(source.adu.lb(), new Bucket(source.adu, ReferenceHolder.bxz ?? (ReferenceHolder.bxz = new Template(bgd))));
        dictionary.Add(source.ahc.lb(), new Bucket(source.ahc, ReferenceHolder.bzh ?? (ReferenceHolder.bzh = new Template(bmz))));
        dictionary.Add(source.agw.lb(), new Bucket(source.agw, ReferenceHolder.bwr ?? (ReferenceHolder.bwr = new Template(bdd))));
        dictionary.Add(source.abe.lb(), new Bucket(source.abe, ReferenceHolder.bvl ?? (ReferenceHolder.bvl = new Template(blk))));
        dictionary.Add(source.afc.lb(), new Bucket(source.afc, ReferenceHolder.bux ?? (ReferenceHolder.bux = new Template(bho))));
        dictionary.Add(source.aaj.lb(), new Bucket(source.aaj, ReferenceHolder.bvw ?? (ReferenceHolder.bvw = new Template(bdf))));
        dictionary.Add(source.aho.lb(), new Bucket(source.aho, ReferenceHolder.bwa ?? (ReferenceHolder.bwa = new Template(box))));
        dictionary.Add(source.acm.lb(), new Bucket(source.acm, ReferenceHolder.bwz ?? (ReferenceHolder.bwz = new Template(bnf))));
        // Deleting a line like this drops its key from every table built afterwards. A caller
        // using the dictionary indexer with that key gets KeyNotFoundException, and TryGetValue
        // returns false. The field bww is then no longer filled by this method.
        dictionary.Add(source.agj.lb(), new Bucket(source.agj, ReferenceHolder.bww ?? (ReferenceHolder.bww = new Template(bdu))));
        dictionary.Add(source.afw.lb(), new Bucket(source.afw, ReferenceHolder.bxj ?? (ReferenceHolder.bxj = new Template(bgl))));
        dictionary.Add(source.adr.lb(), new Bucket(source.adr, ReferenceHolder.bst ?? (ReferenceHolder.bst = new Template(bny))));
        dictionary.Add(source.aew.lb(), new Bucket(source.aew, ReferenceHolder.brz ?? (ReferenceHolder.brz = new Template(bki))));
        dictionary.Add(source.afe.lb(), new Bucket(source.afe, ReferenceHolder.bvh ?? (ReferenceHolder.bvh = new Template(beh))));
        dictionary.Add(source.aep.lb(), new Bucket(source.aep, ReferenceHolder.btn ?? (ReferenceHolder.btn = new Template(bjp))));
        dictionary.Add(source.aft.lb(), new Bucket(source.aft, ReferenceHolder.bxh ?? (ReferenceHolder.bxh = new Template(bix))));
        dictionary.Add(source.ahm.lb(), new Bucket(source.ahm, ReferenceHolder.bsj ?? (ReferenceHolder.bsj = new Template(bil))));
        dictionary.Add(source.aeh.lb(), new Bucket(source.aeh, ReferenceHolder.bwd ?? (ReferenceHolder.bwd = new Template(bdc))));
        dictionary.Add(source.aev.lb(), new Bucket(source.aev, ReferenceHolder.bta ?? (ReferenceHolder.bta = new Template(bpc))));
        dictionary.Add(source.aeu.lb(), new Bucket(source.aeu, ReferenceHolder.btp ?? (ReferenceHolder.btp = new Template(bpw))));
        dictionary.Add(source.ahg.lb(), new Bucket(source.adj, ReferenceHolder.bzm ?? (ReferenceHolder.bzm = new Template(bjx))));
        dictionary.Add(source.ail.lb(), new Bucket(source.ail, ReferenceHolder.bsb ?? (ReferenceHolder.bsb = new Template(bdt))));
        dictionary.Add(source.afa.lb(), new Bucket(source.afa, ReferenceHolder.buf ?? (ReferenceHolder.buf = new Template(bdo))));
        dictionary.Add(source.ace.lb(), new Bucket(source.ace, ReferenceHolder.bwj ?? (ReferenceHolder.bwj = new Template(bfm))));
        dictionary.Add(source.agx.lb(), new Bucket(source.agx, ReferenceHolder.bto ?? (ReferenceHolder.bto = new Template(bpy))));
        dictionary.Add(source.acu.lb(), new Bucket(source.acu, ReferenceHolder.bzj ?? (ReferenceHolder.bzj = new Template(bdm))));
        dictionary.Add(source.agc.lb(), new Bucket(source.agc, ReferenceHolder.bse ?? (ReferenceHolder.bse = new Template(bom))));
        dictionary.Add(source.agb.lb(), new Bucket(source.agb, ReferenceHolder.buu ?? (ReferenceHolder.buu = new Template(bnm))));
        dictionary.Add(source.aav.lb(), new Bucket(source.aav, ReferenceHolder.buk ?? (ReferenceHolder.buk = new Template(bmt))));
        // lb() is called anew on every build, and only its int result becomes the key. If
        // source.afx.lb() returned different values for two sources, the two tables would file
        // their entries under different keys, yet both entries would carry the same Template from
        // bsi.
        dictionary.Add(source.afx.lb(), new Bucket(source.afx, ReferenceHolder.bsi ?? (ReferenceHolder.bsi = new Template(bkn))));
        dictionary.Add(source.acc.lb(), new Bucket(source.acc, ReferenceHolder.bzi ?? (ReferenceHolder.bzi = new Template(bnu))));
        dictionary.Add(source.afh.lb(), new Bucket(source.afh, ReferenceHolder.buw ?? (ReferenceHolder.buw = new Template(bfw))));
        dictionary.Add(source.act.lb(), new Bucket(source.act, ReferenceHolder.bvp ?? (ReferenceHolder.bvp = new Template(bqg))));
        dictionary.Add(source.aaq.lb(), new Bucket(source.aaq, ReferenceHolder.btr ?? (ReferenceHolder.btr = new Template(bpr))));
        dictionary.Add(source.afv.lb(), new Bucket(source.afv, ReferenceHolder.bsl ?? (ReferenceHolder.bsl = new Template(ber))));
        dictionary.Add(source.afk.lb(), new Bucket(source.afk, ReferenceHolder.byd ?? (ReferenceHolder.byd = new Template(bpa))));
        dictionary.Add(source.aay.lb(), new Bucket(source.aay, ReferenceHolder.bzn ?? (ReferenceHolder.bzn = new Template(blw))));
        dictionary.Add(source.abd.lb(), new Bucket(source.abd, ReferenceHolder.byt ?? (ReferenceHolder.byt = new Template(bhm))));
        dictionary.Add(source.aim.lb(), new Bucket(source.aim, ReferenceHolder.btm ?? (ReferenceHolder.btm = new Template(bmg))));
        dictionary.Add(source.adb.lb(), new Bucket(source.adb, ReferenceHolder.but ?? (ReferenceHolder.but = new Template(bfq))));
        dictionary.Add(source.agh.lb(), new Bucket(source.agh, ReferenceHolder.byi ?? (ReferenceHolder.byi = new Template(bmd))));
        dictionary.Add(source.adw.lb(), new Bucket(source.adw, ReferenceHolder.bus ?? (ReferenceHolder.bus = new Template(bpj))));
        dictionary.Add(source.aem.lb(), new Bucket(source.aem, ReferenceHolder.bxl ?? (ReferenceHolder.bxl = new Template(bde))));
        dictionary.Add(source.ads.lb(), new Bucket(source.ads, ReferenceHolder.byq ?? (ReferenceHolder.byq = new Template(bqf))));
        dictionary.Add(source.ago.lb(), new Bucket(source.ago, ReferenceHolder.bym ?? (ReferenceHolder.bym = new Template(bgp))));
        dictionary.Add(source.aau.lb(), new Bucket(source.aau, ReferenceHolder.bxf ?? (ReferenceHolder.bxf = new Template(bnj))));
        dictionary.Add(source.aik.lb(), new Bucket(source.aik, ReferenceHolder.btq ?? (ReferenceHolder.btq = new Template(bnx))));
        dictionary.Add(source.aex.lb(), new Bucket(source.aex, ReferenceHolder.bve ?? (ReferenceHolder.bve = new Template(blt))));
        dictionary.Add(source.afr.lb(), new Bucket(source.afr, ReferenceHolder.byw ?? (ReferenceHolder.byw = new Template(blo))));
        // With this line the table holds 102 entries, about half. The template field is tied to
        // the line, not to the key. bwp is read and filled here whatever int source.acn.lb() turns
        // out to be.
        dictionary.Add(source.acn.lb(), new Bucket(source.acn, ReferenceHolder.bwp ?? (ReferenceHolder.bwp = new Template(bdx))));
        dictionary.Add(source.aiq.lb(), new Bucket(source.aiq, ReferenceHolder.buy ?? (ReferenceHolder.buy = new Template(bpx))));
        dictionary.Add(source.ahe.lb(), new Bucket(source.ahe, ReferenceHolder.bwf ?? (ReferenceHolder.bwf = new Template(bhp))));
        dictionary.Add(source.acv.lb(), new Bucket(source.acv, ReferenceHolder.bvm ?? (ReferenceHolder.bvm = new Template(bgn))));
        dictionary.Add(source.adn.lb(), new Bucket(source.adn, ReferenceHolder.bth ?? (ReferenceHolder.bth = new Template(bjj))));
        dictionary.Add(source.adi.lb(), new Bucket(source.adi, ReferenceHolder.bvc ?? (ReferenceHolder.bvc = new Template(bne))));
        dictionary.Add(source.adl.lb(), new Bucket(source.adl, ReferenceHolder.bva ?? (ReferenceHolder.bva = new Template(bfi))));
        dictionary.Add(source.agk.lb(), new Bucket(source.agk, ReferenceHolder.bru ?? (ReferenceHolder.bru = new Template(bhi))));
        dictionary.Add(source.aan.lb(), new Bucket(source.aan, ReferenceHolder.btd ?? (ReferenceHolder.btd = new Template(bie))));
        dictionary.Add(source.adf.lb(), new Bucket(source.adf, ReferenceHolder.bup ?? (ReferenceHolder.bup = new Template(bnk))));
        dictionary.Add(source.agt.lb(), new Bucket(source.agt, ReferenceHolder.bsm ?? (ReferenceHolder.bsm = new Template(bmn))));
        dictionary.Add(source.aff.lb(), new Bucket(source.aff, ReferenceHolder.bxq ?? (ReferenceHolder.bxq = new Template(bme))));
        dictionary.Add(source.agn.lb(), new Bucket(source.agn, ReferenceHolder.bub ?? (ReferenceHolder.bub = new Template(bei))));
        dictionary.Add(source.aea.lb(), new Bucket(source.aea, ReferenceHolder.bsz ?? (ReferenceHolder.bsz = new Template(bnn))));
        dictionary.Add(source.aej.lb(), new Bucket(source.aej, ReferenceHolder.buo ?? (ReferenceHolder.buo = new Template(bko))));
        dictionary.Add(source.aci.lb(), new Bucket(source.aci, ReferenceHolder.bwb ?? (ReferenceHolder.bwb = new Template(bnp))));
        dictionary.Add(source.agg.lb(), new Bucket(source.agg, ReferenceHolder.btc ?? (ReferenceHolder.btc = new Template(bnz))));
        dictionary.Add(source.afb.lb(), new Bucket(source.afb, ReferenceHolder.bws ?? (ReferenceHolder.bws = new Template(beq))));
        dictionary.Add(source.acr.lb(), new Bucket(source.acr, ReferenceHolder.buq ?? (ReferenceHolder.buq = new Template(bpu))));
        dictionary.Add(source.afy.lb(), new Bucket(source.afy, ReferenceHolder.bti ?? (ReferenceHolder.bti = new Template(bmc))));
        // A Bucket is built on every call, even when its template already exists. A second call
        // made after a first complete call, with no field reset in between, creates 205 new
        // Buckets and no new Templates.
        dictionary.Add(source.ahj.lb(), new Bucket(source.ahj, ReferenceHolder.byu ?? (ReferenceHolder.byu = new Template(bfe))));
        dictionary.Add(source.abb.lb(), new Bucket(source.abb, ReferenceHolder.bsg ?? (ReferenceHolder.bsg = new Template(bpm))));
        dictionary.Add(source.aee.lb(), new Bucket(source.aee, ReferenceHolder.bty ?? (ReferenceHolder.bty = new Template(blb))));
        dictionary.Add(source.agu.lb(), new Bucket(source.agu, ReferenceHolder.bso ?? (ReferenceHolder.bso = new Template(bih))));
        dictionary.Add(source.afj.lb(), new Bucket(source.afj, ReferenceHolder.byz ?? (ReferenceHolder.byz = new Template(bpq))));
        dictionary.Add(source.ady.lb(), new Bucket(source.ady, ReferenceHolder.bye ?? (ReferenceHolder.bye = new Template(bjs))));
        dictionary.Add(source.agq.lb(), new Bucket(source.agq, ReferenceHolder.byp ?? (ReferenceHolder.byp = new Template(bcz))));
        dictionary.Add(source.acz.lb(), new Bucket(source.acz, ReferenceHolder.bvf ?? (ReferenceHolder.bvf = new Template(bea))));
        dictionary.Add(source.abz.lb(), new Bucket(source.abz, ReferenceHolder.bvo ?? (ReferenceHolder.bvo = new Template(bos))));
        dictionary.Add(source.ahh.lb(), new Bucket(source.ahh, ReferenceHolder.bxx ?? (ReferenceHolder.bxx = new Template(bem))));
        dictionary.Add(source.aic.lb(), new Bucket(source.aic, ReferenceHolder.bug ?? (ReferenceHolder.bug = new Template(bhe))));
        dictionary.Add(source.aha.lb(), new Bucket(source.aha, ReferenceHolder.bts ?? (ReferenceHolder.bts = new Template(bhc))));
        dictionary.Add(source.abu.lb(), new Bucket(source.abu, ReferenceHolder.byh ?? (ReferenceHolder.byh = new Template(bkh))));
        dictionary.Add(source.adg.lb(), new Bucket(source.adg, ReferenceHolder.bwy ?? (ReferenceHolder.bwy = new Template(bel))));
        dictionary.Add(source.aec.lb(), new Bucket(source.aec, ReferenceHolder.bss ?? (ReferenceHolder.bss = new Template(bgb))));
        dictionary.Add(source.age.lb(), new Bucket(source.age, ReferenceHolder.bxi ?? (ReferenceHolder.bxi = new Template(bnl))));
        dictionary.Add(source.ahi.lb(), new Bucket(source.ahi, ReferenceHolder.btu ?? (ReferenceHolder.btu = new Template(bmb))));
        dictionary.Add(source.aek.lb(), new Bucket(source.aek, ReferenceHolder.bum ?? (ReferenceHolder.bum = new Template(bmk))));
        dictionary.Add(source.afs.lb(), new Bucket(source.afs, ReferenceHolder.bul ?? (ReferenceHolder.bul = new Template(bdv))));
        dictionary.Add(source.aei.lb(), new Bucket(source.aei, ReferenceHolder.btg ?? (ReferenceHolder.btg = new Template(bge))));
        // This method never sets a ReferenceHolder field back to null. Once a field here is set,
        // it keeps the same Template for the rest of the process unless other code writes to it.
        dictionary.Add(source.adv.lb(), new Bucket(source.adv, ReferenceHolder.byk ?? (ReferenceHolder.byk = new Template(bkz))));
        dictionary.Add(source.acl.lb(), new Bucket(source.acl, ReferenceHolder.bwq ?? (ReferenceHolder.bwq = new Template(bor))));
        dictionary.Add(source.adz.lb(), new Bucket(source.adz, ReferenceHolder.btx ?? (ReferenceHolder.btx = new Template(bhd))));
        dictionary.Add(source.adh.lb(), new Bucket(source.adh, ReferenceHolder.bze ?? (ReferenceHolder.bze = new Template(bcr))));
        dictionary.Add(source.afi.lb(), new Bucket(source.afi, ReferenceHolder.bwi ?? (ReferenceHolder.bwi = new Template(bjz))));
        dictionary.Add(source.abv.lb(), new Bucket(source.abv, ReferenceHolder.bvk ?? (ReferenceHolder.bvk = new Template(bet))));
        dictionary.Add(source.abs.lb(), new Bucket(source.abs, ReferenceHolder.byy ?? (ReferenceHolder.byy = new Template(bhr))));
        dictionary.Add(source.aif.lb(), new Bucket(source.aif, ReferenceHolder.bvu ?? (ReferenceHolder.bvu = new Template(bjt))));
        dictionary.Add(source.ahp.lb(), new Bucket(source.ahp, ReferenceHolder.bwl ?? (ReferenceHolder.bwl = new Template(biy))));
        dictionary.Add(source.aij.lb(), new Bucket(source.aij, ReferenceHolder.bvr ?? (ReferenceHolder.bvr = new Template(bky))));
        dictionary.Add(source.aib.lb(), new Bucket(source.aib, ReferenceHolder.btf ?? (ReferenceHolder.btf = new Template(bma))));
        dictionary.Add(source.adt.lb(), new Bucket(source.adt, ReferenceHolder.brv ?? (ReferenceHolder.brv = new Template(ble))));
        dictionary.Add(source.ahy.lb(), new Bucket(source.ahy, ReferenceHolder.bzf ?? (ReferenceHolder.bzf = new Template(bng))));
        dictionary.Add(source.afu.lb(), new Bucket(source.afu, ReferenceHolder.bzc ?? (ReferenceHolder.bzc = new Template(bgr))));
        dictionary.Add(source.aga.lb(), new Bucket(source.aga, ReferenceHolder.bsa ?? (ReferenceHolder.bsa = new Template(bcv))));
        dictionary.Add(source.aes.lb(), new Bucket(source.aes, ReferenceHolder.buj ?? (ReferenceHolder.buj = new Template(bfk))));
        dictionary.Add(source.aie.lb(), new Bucket(source.aie, ReferenceHolder.bsr ?? (ReferenceHolder.bsr = new Template(bhy))));
        dictionary.Add(source.abi.lb(), new Bucket(source.abi, ReferenceHolder.btz ?? (ReferenceHolder.btz = new Template(blr))));
        dictionary.Add(source.aeg.lb(), new Bucket(source.aeg, ReferenceHolder.byx ?? (ReferenceHolder.byx = new Template(bjd))));
        dictionary.Add(source.afn.lb(), new Bucket(source.afn, ReferenceHolder.bzo ?? (ReferenceHolder.bzo = new Template(bms))));
        // Nothing here checks how the member passed to Template relates to the source member
        // beside it. Only the line itself pairs them. Swapping bms with another line's argument
        // would change the pairing without any error.
        dictionary.Add(source.abt.lb(), new Bucket(source.abt, ReferenceHolder.bxv ?? (ReferenceHolder.bxv = new Template(bly))));
        dictionary.Add(source.abm.lb(), new Bucket(source.abm, ReferenceHolder.bsf ?? (ReferenceHolder.bsf = new Template(bez))));
        dictionary.Add(source.abc.lb(), new Bucket(source.abc, ReferenceHolder.bsk ?? (ReferenceHolder.bsk = new Template(bkq))));
        dictionary.Add(source.ahx.lb(), new Bucket(source.ahx, ReferenceHolder.bsv ?? (ReferenceHolder.bsv = new Template(bcq))));
        dictionary.Add(source.aht.lb(), new Bucket(source.aht, ReferenceHolder.byb ?? (ReferenceHolder.byb = new Template(blx))));
        dictionary.Add(source.agr.lb(), new Bucket(source.agr, ReferenceHolder.bxe ?? (ReferenceHolder.bxe = new Template(bpo))));
        dictionary.Add(source.aig.lb(), new Bucket(source.aig, ReferenceHolder.bwv ?? (ReferenceHolder.bwv = new Template(bgo))));
        dictionary.Add(source.aey.lb(), new Bucket(source.aey, ReferenceHolder.bzg ?? (ReferenceHolder.bzg = new Template(blv))));
        dictionary.Add(source.abn.lb(), new Bucket(source.abn, ReferenceHolder.bvq ?? (ReferenceHolder.bvq = new Template(bew))));
        dictionary.Add(source.ags.lb(), new Bucket(source.ags, ReferenceHolder.byc ?? (ReferenceHolder.byc = new Template(bct))));
        dictionary.Add(source.afz.lb(), new Bucket(source.afz, ReferenceHolder.brw ?? (ReferenceHolder.brw = new Template(bkm))));
        dictionary.Add(source.agf.lb(), new Bucket(source.agf, ReferenceHolder.bvz ?? (ReferenceHolder.bvz = new Template(bfd))));
        dictionary.Add(source.adq.lb(), new Bucket(source.adq, ReferenceHolder.bvv ?? (ReferenceHolder.bvv = new Template(blq))));
        dictionary.Add(source.agl.lb(), new Bucket(source.agl, ReferenceHolder.byj ?? (ReferenceHolder.byj = new Template(bmu))));
        dictionary.Add(source.afg.lb(), new Bucket(source.afg, ReferenceHolder.bsp ?? (ReferenceHolder.bsp = new Template(bec))));
        dictionary.Add(source.agy.lb(), new Bucket(source.agy, ReferenceHolder.bxb ?? (ReferenceHolder.bxb = new Template(bfx))));
        dictionary.Add(source.acj.lb(), new Bucket(source.acj, ReferenceHolder.byl ?? (ReferenceHolder.byl = new Template(bns))));
        dictionary.Add(source.aap.lb(), new Bucket(source.aap, ReferenceHolder.bsd ?? (ReferenceHolder.bsd = new Template(bdy))));
        dictionary.Add(source.ado.lb(), new Bucket(source.ado, ReferenceHolder.btb ?? (ReferenceHolder.btb = new Template(bdh))));
        dictionary.Add(source.afp.lb(), new Bucket(source.afp, ReferenceHolder.byo ?? (ReferenceHolder.byo = new Template(bpp))));
        // The ?? test reads the field once per line. If other code sets bzb back to null, the next
        // call builds a new Template(bdi). Tables built earlier keep the old instance, so old and
        // new tables stop sharing it.
        dictionary.Add(source.acw.lb(), new Bucket(source.acw, ReferenceHolder.bzb ?? (ReferenceHolder.bzb = new Template(bdi))));
        dictionary.Add(source.aeq.lb(), new Bucket(source.aeq, ReferenceHolder.bvt ?? (ReferenceHolder.bvt = new Template(bnq))));
        dictionary.Add(source.ahf.lb(), new Bucket(source.ahf, ReferenceHolder.bwk ?? (ReferenceHolder.bwk = new Template(bpl))));
        dictionary.Add(source.ade.lb(), new Bucket(source.ade, ReferenceHolder.bte ?? (ReferenceHolder.bte = new Template(bej))));
        dictionary.Add(source.ach.lb(), new Bucket(source.ach, ReferenceHolder.bxp ?? (ReferenceHolder.bxp = new Template(bes))));
        dictionary.Add(source.agp.lb(), new Bucket(source.agp, ReferenceHolder.bwx ?? (ReferenceHolder.bwx = new Template(bid))));
        dictionary.Add(source.abf.lb(), new Bucket(source.abf, ReferenceHolder.brt ?? (ReferenceHolder.brt = new Template(boe))));
        dictionary.Add(source.aet.lb(), new Bucket(source.aet, ReferenceHolder.bur ?? (ReferenceHolder.bur = new Template(bhj))));
        dictionary.Add(source.adm.lb(), new Bucket(source.adm, ReferenceHolder.bry ?? (ReferenceHolder.bry = new Template(bhz))));
        dictionary.Add(source.abg.lb(), new Bucket(source.abg, ReferenceHolder.bvd ?? (ReferenceHolder.bvd = new Template(bfy))));
        dictionary.Add(source.aal.lb(), new Bucket(source.aal, ReferenceHolder.bsy ?? (ReferenceHolder.bsy = new Template(bks))));
        dictionary.Add(source.abj.lb(), new Bucket(source.abj, ReferenceHolder.bua ?? (ReferenceHolder.bua = new Template(bmi))));
        dictionary.Add(source.aeo.lb(), new Bucket(source.aeo, ReferenceHolder.bwn ?? (ReferenceHolder.bwn = new Template(bli))));
        dictionary.Add(source.agm.lb(), new Bucket(source.agm, ReferenceHolder.bya ?? (ReferenceHolder.bya = new Template(bgq))));
        dictionary.Add(source.aip.lb(), new Bucket(source.aip, ReferenceHolder.byf ?? (ReferenceHolder.byf = new Template(bpg))));
        dictionary.Add(source.aii.lb(), new Bucket(source.aii, ReferenceHolder.bwm ?? (ReferenceHolder.bwm = new Template(bhk))));
        dictionary.Add(source.adx.lb(), new Bucket(source.adx, ReferenceHolder.bxo ?? (ReferenceHolder.bxo = new Template(bim))));
        dictionary.Add(source.aen.lb(), new Bucket(source.aen, ReferenceHolder.bun ?? (ReferenceHolder.bun = new Template(bph))));
        dictionary.Add(source.ahr.lb(), new Bucket(source.ahr, ReferenceHolder.bxr ?? (ReferenceHolder.bxr = new Template(bkw))));
        dictionary.Add(source.aid.lb(), new Bucket(source.aid, ReferenceHolder.brs ?? (ReferenceHolder.brs = new Template(beo))));
        dictionary.Add(source.agd.lb(), new Bucket(source.agd, ReferenceHolder.bxu ?? (ReferenceHolder.bxu = new Template(blf))));
        dictionary.Add(source.adk.lb(), new Bucket(source.adk, ReferenceHolder.bsw ?? (ReferenceHolder.bsw = new Template(beg))));
        dictionary.Add(source.agz.lb(), new Bucket(source.agz, ReferenceHolder.bzd ?? (ReferenceHolder.bzd = new Template(bqh))));
        // This is the 205th and last entry. Reaching the return means all 205 keys were distinct,
        // and every ReferenceHolder field read in the method now holds a Template, whether it was
        // stored just now or earlier.
        dictionary.Add(source.aia.lb(), new Bucket(source.aia, ReferenceHolder.btl ?? (ReferenceHolder.btl = new Template(bjc))));
        // The caller gets a dictionary that no other code holds yet. Its Buckets are new, but
        // their templates are the shared static ones, so adding, replacing or removing entries in
        // it leaves the ReferenceHolder fields unchanged.
        return dictionary;
    }

}
