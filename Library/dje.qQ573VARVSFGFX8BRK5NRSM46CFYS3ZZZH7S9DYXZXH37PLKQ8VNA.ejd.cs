/*
 * Builds a table that maps integer ids to ft values. Each ft pairs an entry read from a q instance
 * with an fo handler delegate. The private static method bme reads the members of its q argument
 * in a fixed sequence, takes each key from an akp() call, and inserts through a local Register
 * helper. Handler delegates are created lazily and kept in fields on gs, so repeated calls reuse
 * the same delegate instances while every call returns a new dictionary.
 */
using System.Collections.Generic;

internal sealed partial class dje_qQ573VARVSFGFX8BRK5NRSM46CFYS3ZZZH7S9DYXZXH37PLKQ8VNA_ejd
{
    /// <summary>
    /// Returns a new dictionary filled by 205 Register calls, keyed by the int that each akp() call
    /// returns. A null source ends the method with a NullReferenceException before anything is
    /// returned. A key that repeats ends it with an ArgumentException from Dictionary.Add. In
    /// either case the caller gets no partial table, but gs fields assigned before the failure keep
    /// the delegates stored in them.
    /// </summary>
    private static Dictionary<int, ft> bme(q source)
    {
        // The starting capacity of 256 is above the 205 entries added below, so the dictionary
        // never has to grow and rehash while it is filled. More than 51 further registrations
        // would make it resize once during construction.
        Dictionary<int, ft> handlers = new Dictionary<int, ft>(256);

        // This local helper closes over handlers and wraps entry and handler in a new ft. It
        // inserts with Add rather than the indexer, so a repeated id throws instead of silently
        // overwriting the earlier pair.
        void Register(int id, cm entry, fo handler) => handlers.Add(id, new ft(entry, handler));

        // Each line is evaluated in the same order: the id from akp(), then the entry member, then
        // the gs field. Only if that field is null is a new fo delegate over the named method
        // created and stored, and then Register runs. After a call that completes, every field
        // used here holds a delegate, so later calls reuse those delegates and allocate no new fo
        // objects.
        Register(source.mx.akp(), source.mx, gs.byz ??= new fo(bix));
        // Because ??= assigns only when the field is null, two lines that named the same gs field
        // would both receive the delegate stored by whichever ran first. The second line would not
        // get a delegate over its own method.
        Register(source.st.akp(), source.st, gs.bwy ??= new fo(blb));
        Register(source.tq.akp(), source.tq, gs.bti ??= new fo(bgy));
        Register(source.nd.akp(), source.nd, gs.cab ??= new fo(bfd));
        Register(source.pn.akp(), source.pn, gs.byu ??= new fo(bfl));
        Register(source.pt.akp(), source.pt, gs.bzs ??= new fo(bif));
        Register(source.oq.akp(), source.oq, gs.cam ??= new fo(bkp));
        Register(source.sy.akp(), source.sy, gs.bxh ??= new fo(bpk));
        Register(source.mh.akp(), source.mh, gs.bxp ??= new fo(bny));
        Register(source.lp.akp(), source.lp, gs.byl ??= new fo(bic));
        Register(source.tw.akp(), source.tw, gs.byt ??= new fo(bra));
        Register(source.qu.akp(), source.qu, gs.bwt ??= new fo(blk));
        Register(source.te.akp(), source.te, gs.cal ??= new fo(bed));
        Register(source.mo.akp(), source.mo, gs.bwj ??= new fo(brl));
        Register(source.nm.akp(), source.nm, gs.buu ??= new fo(bju));
        Register(source.nf.akp(), source.nf, gs.bwo ??= new fo(bjb));
        Register(source.ms.akp(), source.ms, gs.bty ??= new fo(bmb));
        Register(source.qw.akp(), source.qw, gs.bxu ??= new fo(bpc));
        // bme is static, so each method group passed to new fo must be a static method reachable
        // from this class. The cached delegates therefore capture no instance and stay usable for
        // as long as the gs fields hold them.
        Register(source.sv.akp(), source.sv, gs.bzo ??= new fo(bim));
        Register(source.me.akp(), source.me, gs.byb ??= new fo(bho));
        Register(source.sd.akp(), source.sd, gs.bwh ??= new fo(boe));
        Register(source.oh.akp(), source.oh, gs.bye ??= new fo(bnt));
        Register(source.qt.akp(), source.qt, gs.buk ??= new fo(bpv));
        Register(source.mv.akp(), source.mv, gs.bwa ??= new fo(bkd));
        Register(source.td.akp(), source.td, gs.bwz ??= new fo(beu));
        Register(source.nx.akp(), source.nx, gs.bul ??= new fo(biz));
        Register(source.th.akp(), source.th, gs.byo ??= new fo(bkt));
        Register(source.mr.akp(), source.mr, gs.bsy ??= new fo(bpi));
        Register(source.lt.akp(), source.lt, gs.bxd ??= new fo(bjm));
        Register(source.ql.akp(), source.ql, gs.btd ??= new fo(bmt));
        Register(source.md.akp(), source.md, gs.bzt ??= new fo(bqk));
        Register(source.pz.akp(), source.pz, gs.bxi ??= new fo(bja));
        Register(source.ss.akp(), source.ss, gs.bzw ??= new fo(boc));
        Register(source.tc.akp(), source.tc, gs.buw ??= new fo(blc));
        Register(source.mg.akp(), source.mg, gs.bvi ??= new fo(bje));
        Register(source.lv.akp(), source.lv, gs.bvw ??= new fo(bjh));
        Register(source.lz.akp(), source.lz, gs.bxf ??= new fo(beq));
        Register(source.ta.akp(), source.ta, gs.btr ??= new fo(bkr));
        // Order matters only when something fails. An exception at a given line leaves the earlier
        // entries in a local dictionary that is then discarded, and the gs fields on later lines
        // stay unassigned.
        Register(source.ni.akp(), source.ni, gs.bvj ??= new fo(boj));
        Register(source.ne.akp(), source.ne, gs.byd ??= new fo(bhg));
        Register(source.pj.akp(), source.pj, gs.byn ??= new fo(bns));
        Register(source.nn.akp(), source.nn, gs.bvd ??= new fo(boh));
        Register(source.ly.akp(), source.ly, gs.bvf ??= new fo(bpj));
        Register(source.pl.akp(), source.pl, gs.bxv ??= new fo(bof));
        Register(source.nr.akp(), source.nr, gs.bwc ??= new fo(bqr));
        Register(source.tx.akp(), source.tx, gs.byx ??= new fo(bli));
        Register(source.qy.akp(), source.qy, gs.bwk ??= new fo(bji));
        Register(source.my.akp(), source.my, gs.bto ??= new fo(bqb));
        Register(source.nw.akp(), source.nw, gs.byh ??= new fo(bfk));
        Register(source.ma.akp(), source.ma, gs.bux ??= new fo(bht));
        Register(source.mw.akp(), source.mw, gs.bve ??= new fo(brg));
        Register(source.qh.akp(), source.qh, gs.bzh ??= new fo(bes));
        Register(source.sl.akp(), source.sl, gs.btv ??= new fo(brh));
        Register(source.pc.akp(), source.pc, gs.bza ??= new fo(bhk));
        Register(source.sk.akp(), source.sk, gs.cai ??= new fo(bog));
        Register(source.se.akp(), source.se, gs.bxs ??= new fo(bek));
        Register(source.ml.akp(), source.ml, gs.bwm ??= new fo(bmr));
        Register(source.qk.akp(), source.qk, gs.bvy ??= new fo(biv));
        Register(source.lq.akp(), source.lq, gs.bwx ??= new fo(bem));
        Register(source.sw.akp(), source.sw, gs.bxb ??= new fo(bqe));
        Register(source.nt.akp(), source.nt, gs.bya ??= new fo(bom));
        Register(source.rr.akp(), source.rr, gs.bxx ??= new fo(bfb));
        Register(source.re.akp(), source.re, gs.byk ??= new fo(bhs));
        Register(source.oz.akp(), source.oz, gs.btu ??= new fo(bpf));
        Register(source.qe.akp(), source.qe, gs.bta ??= new fo(blp));
        Register(source.qm.akp(), source.qm, gs.bwi ??= new fo(bfo));
        Register(source.px.akp(), source.px, gs.buo ??= new fo(bkw));
        Register(source.rb.akp(), source.rb, gs.byi ??= new fo(bke));
        Register(source.su.akp(), source.su, gs.btk ??= new fo(bjs));
        Register(source.pp.akp(), source.pp, gs.bxe ??= new fo(bej));
        Register(source.qd.akp(), source.qd, gs.bub ??= new fo(bqj));
        Register(source.qc.akp(), source.qc, gs.buq ??= new fo(brd));
        Register(source.so.akp(), source.oq, gs.can ??= new fo(ble));
        Register(source.tu.akp(), source.tu, gs.btc ??= new fo(bfa));
        Register(source.qi.akp(), source.qi, gs.bvg ??= new fo(bev));
        Register(source.nl.akp(), source.nl, gs.bxk ??= new fo(bgt));
        Register(source.sf.akp(), source.sf, gs.bup ??= new fo(brf));
        Register(source.ob.akp(), source.ob, gs.cak ??= new fo(bet));
        Register(source.rk.akp(), source.rk, gs.btf ??= new fo(bpt));
        Register(source.rj.akp(), source.rj, gs.bvv ??= new fo(bot));
        Register(source.mc.akp(), source.mc, gs.bvl ??= new fo(boa));
        Register(source.rf.akp(), source.rf, gs.btj ??= new fo(blu));
        Register(source.nj.akp(), source.nj, gs.caj ??= new fo(bpb));
        Register(source.qp.akp(), source.qp, gs.bvx ??= new fo(bhd));
        Register(source.oa.akp(), source.oa, gs.bwq ??= new fo(brn));
        Register(source.lx.akp(), source.lx, gs.bus ??= new fo(bqy));
        Register(source.rd.akp(), source.rd, gs.btm ??= new fo(bfy));
        Register(source.qs.akp(), source.qs, gs.bze ??= new fo(bqh));
        // Lookups by id do not depend on where a line sits in this sequence. Lines can be
        // reordered without changing what the returned table yields, as long as every id stays
        // distinct.
        Register(source.mf.akp(), source.mf, gs.cao ??= new fo(bnd));
        Register(source.mk.akp(), source.mk, gs.bzu ??= new fo(bit));
        Register(source.tv.akp(), source.tv, gs.bun ??= new fo(bnn));
        Register(source.oi.akp(), source.oi, gs.bvu ??= new fo(bgx));
        Register(source.rp.akp(), source.rp, gs.bzj ??= new fo(bnk));
        Register(source.pe.akp(), source.pe, gs.bvt ??= new fo(bqq));
        Register(source.pu.akp(), source.pu, gs.bym ??= new fo(bel));
        Register(source.pa.akp(), source.pa, gs.bzr ??= new fo(brm));
        Register(source.rw.akp(), source.rw, gs.bzn ??= new fo(bhw));
        Register(source.mb.akp(), source.mb, gs.byg ??= new fo(boq));
        Register(source.tt.akp(), source.tt, gs.bur ??= new fo(bpe));
        Register(source.qf.akp(), source.qf, gs.bwf ??= new fo(bna));
        Register(source.qz.akp(), source.qz, gs.bzx ??= new fo(bmv));
        Register(source.nu.akp(), source.nu, gs.bxq ??= new fo(bfe));
        Register(source.tz.akp(), source.tz, gs.bvz ??= new fo(bre));
        Register(source.sm.akp(), source.sm, gs.bxg ??= new fo(biw));
        Register(source.oc.akp(), source.oc, gs.bwn ??= new fo(bhu));
        Register(source.ov.akp(), source.ov, gs.bui ??= new fo(bkq));
        Register(source.op.akp(), source.op, gs.bwd ??= new fo(bol));
        Register(source.ot.akp(), source.ot, gs.bwb ??= new fo(bgp));
        Register(source.rs.akp(), source.rs, gs.bsv ??= new fo(bip));
        Register(source.lu.akp(), source.lu, gs.bue ??= new fo(bjl));
        Register(source.ol.akp(), source.ol, gs.bvq ??= new fo(bor));
        Register(source.sb.akp(), source.sb, gs.btn ??= new fo(bnu));
        Register(source.qn.akp(), source.qn, gs.byr ??= new fo(bnl));
        Register(source.rv.akp(), source.rv, gs.bvc ??= new fo(bfp));
        Register(source.pi.akp(), source.pi, gs.bua ??= new fo(bou));
        Register(source.pr.akp(), source.pr, gs.bvp ??= new fo(blv));
        Register(source.np.akp(), source.np, gs.bxc ??= new fo(bow));
        Register(source.ro.akp(), source.ro, gs.bud ??= new fo(bpg));
        Register(source.qj.akp(), source.qj, gs.bxt ??= new fo(bfx));
        Register(source.ny.akp(), source.ny, gs.bvr ??= new fo(brb));
        Register(source.rg.akp(), source.rg, gs.buj ??= new fo(bnj));
        Register(source.sr.akp(), source.sr, gs.bzv ??= new fo(bgl));
        Register(source.mi.akp(), source.mi, gs.bth ??= new fo(bqt));
        Register(source.pm.akp(), source.pm, gs.buz ??= new fo(bmi));
        Register(source.sc.akp(), source.sc, gs.btp ??= new fo(bjo));
        Register(source.qr.akp(), source.qr, gs.caa ??= new fo(bqx));
        Register(source.pg.akp(), source.pg, gs.bzf ??= new fo(bkz));
        Register(source.ry.akp(), source.ry, gs.bzq ??= new fo(beg));
        Register(source.og.akp(), source.og, gs.bwg ??= new fo(bfh));
        Register(source.ng.akp(), source.ng, gs.bwp ??= new fo(bpz));
        Register(source.sp.akp(), source.sp, gs.byy ??= new fo(bft));
        Register(source.tk.akp(), source.tk, gs.bvh ??= new fo(bil));
        Register(source.si.akp(), source.si, gs.but ??= new fo(bij));
        Register(source.nb.akp(), source.nb, gs.bzi ??= new fo(blo));
        Register(source.om.akp(), source.om, gs.bxz ??= new fo(bfs));
        Register(source.pk.akp(), source.pk, gs.btt ??= new fo(bhi));
        Register(source.rm.akp(), source.rm, gs.byj ??= new fo(bos));
        Register(source.sq.akp(), source.sq, gs.buv ??= new fo(bni));
        // Removing a line drops that id from the table. TryGetValue on the returned dictionary
        // then reports false for it, and the indexer throws KeyNotFoundException. That line's gs
        // field is also no longer set by this method.
        Register(source.ps.akp(), source.ps, gs.bvn ??= new fo(bnr));
        Register(source.ra.akp(), source.ra, gs.bvm ??= new fo(bfc));
        Register(source.pq.akp(), source.pq, gs.buh ??= new fo(bhl));
        Register(source.pd.akp(), source.pd, gs.bzl ??= new fo(bmg));
        Register(source.ns.akp(), source.ns, gs.bxr ??= new fo(bpy));
        Register(source.ph.akp(), source.ph, gs.buy ??= new fo(bik));
        Register(source.oo.akp(), source.oo, gs.caf ??= new fo(bdy));
        Register(source.qq.akp(), source.qq, gs.bxj ??= new fo(blg));
        Register(source.nc.akp(), source.nc, gs.bwl ??= new fo(bga));
        Register(source.mz.akp(), source.mz, gs.bzz ??= new fo(biy));
        Register(source.tn.akp(), source.tn, gs.bwv ??= new fo(bla));
        Register(source.sx.akp(), source.sx, gs.bxm ??= new fo(bkf));
        Register(source.ts.akp(), source.ts, gs.bws ??= new fo(bmf));
        Register(source.tj.akp(), source.tj, gs.bug ??= new fo(bnh));
        Register(source.pb.akp(), source.pb, gs.bsw ??= new fo(bml));
        Register(source.tg.akp(), source.tg, gs.cag ??= new fo(bon));
        Register(source.rc.akp(), source.rc, gs.cad ??= new fo(bhy));
        Register(source.ri.akp(), source.ri, gs.btb ??= new fo(bec));
        Register(source.qa.akp(), source.qa, gs.bvk ??= new fo(bgr));
        Register(source.tm.akp(), source.tm, gs.bts ??= new fo(bjf));
        Register(source.mp.akp(), source.mp, gs.bva ??= new fo(bmy));
        Register(source.po.akp(), source.po, gs.bzy ??= new fo(bkk));
        Register(source.qv.akp(), source.qv, gs.cap ??= new fo(bnz));
        Register(source.na.akp(), source.na, gs.byw ??= new fo(bnf));
        Register(source.mt.akp(), source.mt, gs.btg ??= new fo(bgg));
        Register(source.mj.akp(), source.mj, gs.btl ??= new fo(blx));
        Register(source.tf.akp(), source.tf, gs.btw ??= new fo(bdx));
        Register(source.tb.akp(), source.tb, gs.bzc ??= new fo(bne));
        Register(source.rz.akp(), source.rz, gs.byf ??= new fo(bqv));
        Register(source.tp.akp(), source.tp, gs.bxw ??= new fo(bhv));
        Register(source.qg.akp(), source.qg, gs.cah ??= new fo(bnc));
        Register(source.mu.akp(), source.mu, gs.bwr ??= new fo(bgd));
        Register(source.sa.akp(), source.sa, gs.bzd ??= new fo(bea));
        Register(source.rh.akp(), source.rh, gs.bsx ??= new fo(blt));
        Register(source.rn.akp(), source.rn, gs.bxa ??= new fo(bgk));
        Register(source.oy.akp(), source.oy, gs.bww ??= new fo(bmx));
        Register(source.rt.akp(), source.rt, gs.bzk ??= new fo(bob));
        Register(source.qo.akp(), source.qo, gs.btq ??= new fo(bfj));
        Register(source.sg.akp(), source.sg, gs.byc ??= new fo(bhe));
        Register(source.nq.akp(), source.nq, gs.bzm ??= new fo(boz));
        Register(source.lw.akp(), source.lw, gs.bte ??= new fo(bff));
        Register(source.ow.akp(), source.ow, gs.buc ??= new fo(beo));
        Register(source.qx.akp(), source.qx, gs.bzp ??= new fo(bqw));
        Register(source.od.akp(), source.od, gs.cac ??= new fo(bep));
        Register(source.py.akp(), source.py, gs.bwu ??= new fo(box));
        Register(source.sn.akp(), source.sn, gs.bxl ??= new fo(bqs));
        Register(source.ok.akp(), source.ok, gs.buf ??= new fo(bfq));
        Register(source.no.akp(), source.no, gs.byq ??= new fo(bfz));
        Register(source.rx.akp(), source.rx, gs.bxy ??= new fo(bjk));
        Register(source.mm.akp(), source.mm, gs.bsu ??= new fo(bpl));
        // A new registration needs a distinct id, an entry read from source and its own gs field
        // to cache the delegate. The target method must match the signature of the fo delegate
        // type, which the compiler checks at the new fo(...) expression.
        Register(source.qb.akp(), source.qb, gs.bvs ??= new fo(biq));
        Register(source.ou.akp(), source.ou, gs.bsz ??= new fo(bjg));
        Register(source.mn.akp(), source.mn, gs.bwe ??= new fo(bhf));
        Register(source.ls.akp(), source.ls, gs.btz ??= new fo(blz));
        Register(source.mq.akp(), source.mq, gs.bvb ??= new fo(bnp));
        Register(source.pw.akp(), source.pw, gs.bxo ??= new fo(bmp));
        Register(source.ru.akp(), source.ru, gs.bzb ??= new fo(bhx));
        Register(source.ty.akp(), source.ty, gs.bzg ??= new fo(bqn));
        Register(source.tr.akp(), source.tr, gs.bxn ??= new fo(bir));
        Register(source.pf.akp(), source.pf, gs.byp ??= new fo(bjt));
        Register(source.pv.akp(), source.pv, gs.bvo ??= new fo(bqo));
        Register(source.sz.akp(), source.sz, gs.bys ??= new fo(bmd));
        Register(source.tl.akp(), source.tl, gs.bst ??= new fo(bfv));
        Register(source.rl.akp(), source.rl, gs.byv ??= new fo(bmm));
        Register(source.os.akp(), source.os, gs.btx ??= new fo(bfn));
        Register(source.sh.akp(), source.sh, gs.cae ??= new fo(bro));
        // This is the last of the 205 registrations. Nothing is added to or removed from the table
        // after this point.
        Register(source.ti.akp(), source.ti, gs.bum ??= new fo(bkj));
        // The dictionary goes straight to the caller, who owns it from here. Changes the caller
        // makes to it do not touch the delegates held in the gs fields.
        return handlers;
    }
}
