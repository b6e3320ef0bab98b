/*
 * Builds a lookup table from one CodeSet. Each key is the int returned by calling aij() on one of
 * a fixed list of the set's members, and each value is a CodeEntry pairing that same member with a
 * second value named in this class's scope. The single static method reads the CodeSet member by
 * member, adds every pair to a new Dictionary and returns it, so this part of the class keeps no
 * state between calls. All keys must differ: the first repeat ends the whole build, and no partial
 * table is returned. Every call builds a fresh dictionary, so a caller that wants to reuse the
 * table has to keep the result itself.
 */
using System.Collections.Generic;

internal sealed partial class LookupTableBuilder
{
    /// <summary>
    /// The result depends only on the CodeSet passed in and on the second values in scope when the
    /// method runs. Nothing is cached, so each call repeats all 205 inserts and allocates a new
    /// dictionary. If codeSet is null, the first member read throws NullReferenceException before
    /// any entry is added.
    /// </summary>
    private static Dictionary<int, CodeEntry> BuildLookup(CodeSet codeSet)
    {
        // Reserves room for 256 entries. The method adds 205, so the table never has to grow
        // during the build. More than 51 further entries would pass that figure. That still works,
        // but the dictionary then has to resize and rehash once its count goes past the reserved
        // capacity.
        Dictionary<int, CodeEntry> dictionary = new Dictionary<int, CodeEntry>(256);
        // Each line follows one pattern. The key is the int that aij() returns for a member, and
        // the CodeEntry is built from that same member plus its paired second value. When adding a
        // line, both references must name the same member, or the entry will be filed under
        // another member's key.
        dictionary.Add(codeSet.xs.aij(), new CodeEntry(codeSet.xs, avv));
        // Add, unlike the indexer, throws ArgumentException when the key is already present. For
        // example, if this member's aij() returned 7 and so did the member above, the build would
        // stop here and the caller would get no table at all. A clash therefore shows up at once
        // instead of one entry quietly replacing another.
        dictionary.Add(codeSet.adk.aij(), new CodeEntry(codeSet.adk, bbp));
        dictionary.Add(codeSet.aad.aij(), new CodeEntry(codeSet.aad, bft));
        dictionary.Add(codeSet.abd.aij(), new CodeEntry(codeSet.abd, avb));
        dictionary.Add(codeSet.abf.aij(), new CodeEntry(codeSet.abf, awu));
        dictionary.Add(codeSet.aar.aij(), new CodeEntry(codeSet.aar, bfq));
        dictionary.Add(codeSet.wv.aij(), new CodeEntry(codeSet.wv, bfw));
        dictionary.Add(codeSet.abh.aij(), new CodeEntry(codeSet.abh, atl));
        dictionary.Add(codeSet.ade.aij(), new CodeEntry(codeSet.ade, axv));
        dictionary.Add(codeSet.wx.aij(), new CodeEntry(codeSet.wx, axq));
        dictionary.Add(codeSet.aax.aij(), new CodeEntry(codeSet.aax, bai));
        dictionary.Add(codeSet.aem.aij(), new CodeEntry(codeSet.aem, aut));
        dictionary.Add(codeSet.aaf.aij(), new CodeEntry(codeSet.aaf, beh));
        dictionary.Add(codeSet.zy.aij(), new CodeEntry(codeSet.zy, bby));
        dictionary.Add(codeSet.adh.aij(), new CodeEntry(codeSet.adh, axg));
        dictionary.Add(codeSet.ace.aij(), new CodeEntry(codeSet.ace, bdo));
        dictionary.Add(codeSet.acy.aij(), new CodeEntry(codeSet.acy, azp));
        dictionary.Add(codeSet.abv.aij(), new CodeEntry(codeSet.abv, atj));
        dictionary.Add(codeSet.xt.aij(), new CodeEntry(codeSet.xt, bcs));
        dictionary.Add(codeSet.ads.aij(), new CodeEntry(codeSet.ads, bfb));
        dictionary.Add(codeSet.aca.aij(), new CodeEntry(codeSet.aca, bes));
        dictionary.Add(codeSet.ya.aij(), new CodeEntry(codeSet.ya, avd));
        dictionary.Add(codeSet.abp.aij(), new CodeEntry(codeSet.abp, bed));
        dictionary.Add(codeSet.ws.aij(), new CodeEntry(codeSet.ws, aub));
        dictionary.Add(codeSet.aep.aij(), new CodeEntry(codeSet.aep, azr));
        dictionary.Add(codeSet.aaw.aij(), new CodeEntry(codeSet.aaw, bcp));
        dictionary.Add(codeSet.yt.aij(), new CodeEntry(codeSet.yt, bgk));
        // Lookups by key do not depend on where a line sits in this list. A key clash, however, is
        // reported at whichever of the two colliding lines runs later, which helps locate the
        // pair.
        dictionary.Add(codeSet.ada.aij(), new CodeEntry(codeSet.ada, bda));
        dictionary.Add(codeSet.aee.aij(), new CodeEntry(codeSet.aee, ban));
        dictionary.Add(codeSet.aew.aij(), new CodeEntry(codeSet.aew, bfz));
        dictionary.Add(codeSet.adm.aij(), new CodeEntry(codeSet.adm, bgn));
        dictionary.Add(codeSet.aec.aij(), new CodeEntry(codeSet.aec, bbw));
        dictionary.Add(codeSet.yz.aij(), new CodeEntry(codeSet.yz, bcq));
        dictionary.Add(codeSet.xm.aij(), new CodeEntry(codeSet.xm, axb));
        dictionary.Add(codeSet.xz.aij(), new CodeEntry(codeSet.xz, att));
        dictionary.Add(codeSet.zp.aij(), new CodeEntry(codeSet.zp, axp));
        dictionary.Add(codeSet.adq.aij(), new CodeEntry(codeSet.adq, azh));
        dictionary.Add(codeSet.zo.aij(), new CodeEntry(codeSet.zo, bbh));
        dictionary.Add(codeSet.adw.aij(), new CodeEntry(codeSet.adw, avz));
        dictionary.Add(codeSet.yh.aij(), new CodeEntry(codeSet.yh, bbt));
        dictionary.Add(codeSet.aes.aij(), new CodeEntry(codeSet.aes, bbm));
        dictionary.Add(codeSet.adp.aij(), new CodeEntry(codeSet.adp, auy));
        dictionary.Add(codeSet.zg.aij(), new CodeEntry(codeSet.zg, avh));
        dictionary.Add(codeSet.abu.aij(), new CodeEntry(codeSet.abu, baa));
        dictionary.Add(codeSet.zn.aij(), new CodeEntry(codeSet.zn, bdf));
        dictionary.Add(codeSet.acs.aij(), new CodeEntry(codeSet.acs, bgh));
        dictionary.Add(codeSet.aeh.aij(), new CodeEntry(codeSet.aeh, bbq));
        dictionary.Add(codeSet.aeq.aij(), new CodeEntry(codeSet.aeq, bbu));
        dictionary.Add(codeSet.aaz.aij(), new CodeEntry(codeSet.aaz, bfg));
        dictionary.Add(codeSet.aap.aij(), new CodeEntry(codeSet.aap, azy));
        dictionary.Add(codeSet.aei.aij(), new CodeEntry(codeSet.aei, auk));
        // The unqualified second values are resolved from this class's scope. Because the method
        // is static, they cannot be instance members. Each one is read at the moment its line
        // runs, so a later build picks up whatever it holds then.
        dictionary.Add(codeSet.aak.aij(), new CodeEntry(codeSet.aak, bgg));
        dictionary.Add(codeSet.abl.aij(), new CodeEntry(codeSet.abl, bbj));
        dictionary.Add(codeSet.aaa.aij(), new CodeEntry(codeSet.aaa, bge));
        dictionary.Add(codeSet.yo.aij(), new CodeEntry(codeSet.yo, bfl));
        dictionary.Add(codeSet.aaq.aij(), new CodeEntry(codeSet.aaq, bdy));
        dictionary.Add(codeSet.wy.aij(), new CodeEntry(codeSet.wy, aza));
        dictionary.Add(codeSet.acg.aij(), new CodeEntry(codeSet.acg, awe));
        dictionary.Add(codeSet.aag.aij(), new CodeEntry(codeSet.aag, bfj));
        dictionary.Add(codeSet.ack.aij(), new CodeEntry(codeSet.ack, axj));
        dictionary.Add(codeSet.abg.aij(), new CodeEntry(codeSet.abg, bgl));
        dictionary.Add(codeSet.yn.aij(), new CodeEntry(codeSet.yn, bay));
        dictionary.Add(codeSet.aey.aij(), new CodeEntry(codeSet.aey, bam));
        dictionary.Add(codeSet.aac.aij(), new CodeEntry(codeSet.aac, bce));
        dictionary.Add(codeSet.xn.aij(), new CodeEntry(codeSet.xn, azc));
        dictionary.Add(codeSet.aeg.aij(), new CodeEntry(codeSet.aeg, auu));
        dictionary.Add(codeSet.yu.aij(), new CodeEntry(codeSet.yu, bdv));
        dictionary.Add(codeSet.aav.aij(), new CodeEntry(codeSet.aav, bek));
        dictionary.Add(codeSet.zv.aij(), new CodeEntry(codeSet.zv, ayk));
        dictionary.Add(codeSet.xc.aij(), new CodeEntry(codeSet.xc, aur));
        dictionary.Add(codeSet.zs.aij(), new CodeEntry(codeSet.zs, baj));
        dictionary.Add(codeSet.aea.aij(), new CodeEntry(codeSet.aea, bfh));
        dictionary.Add(codeSet.zj.aij(), new CodeEntry(codeSet.zj, ayu));
        dictionary.Add(codeSet.wz.aij(), new CodeEntry(codeSet.wz, bgx));
        dictionary.Add(codeSet.abx.aij(), new CodeEntry(codeSet.abx, bcd));
        dictionary.Add(codeSet.xd.aij(), new CodeEntry(codeSet.xd, axm));
        // Removing a line drops that key from the table entirely, and later lookups for it simply
        // miss. The reserved capacity needs no change for removals, only for growth past 256.
        dictionary.Add(codeSet.abm.aij(), new CodeEntry(codeSet.abm, awv));
        dictionary.Add(codeSet.zh.aij(), new CodeEntry(codeSet.zh, bar));
        dictionary.Add(codeSet.yr.aij(), new CodeEntry(codeSet.yr, awc));
        dictionary.Add(codeSet.abb.aij(), new CodeEntry(codeSet.abb, ayj));
        dictionary.Add(codeSet.wq.aij(), new CodeEntry(codeSet.wq, ayi));
        dictionary.Add(codeSet.aef.aij(), new CodeEntry(codeSet.aef, avj));
        dictionary.Add(codeSet.abq.aij(), new CodeEntry(codeSet.abq, avp));
        dictionary.Add(codeSet.acl.aij(), new CodeEntry(codeSet.acl, bao));
        dictionary.Add(codeSet.yc.aij(), new CodeEntry(codeSet.yc, atm));
        dictionary.Add(codeSet.acp.aij(), new CodeEntry(codeSet.acp, bdw));
        dictionary.Add(codeSet.aaj.aij(), new CodeEntry(codeSet.aaj, aud));
        dictionary.Add(codeSet.aas.aij(), new CodeEntry(codeSet.aas, bal));
        dictionary.Add(codeSet.ye.aij(), new CodeEntry(codeSet.ye, bfa));
        dictionary.Add(codeSet.aby.aij(), new CodeEntry(codeSet.aby, azf));
        dictionary.Add(codeSet.aau.aij(), new CodeEntry(codeSet.aau, bfx));
        dictionary.Add(codeSet.abi.aij(), new CodeEntry(codeSet.abi, avl));
        dictionary.Add(codeSet.wu.aij(), new CodeEntry(codeSet.wu, ayr));
        dictionary.Add(codeSet.xb.aij(), new CodeEntry(codeSet.xb, bcw));
        dictionary.Add(codeSet.abk.aij(), new CodeEntry(codeSet.abk, axa));
        dictionary.Add(codeSet.zi.aij(), new CodeEntry(codeSet.zi, awn));
        dictionary.Add(codeSet.abr.aij(), new CodeEntry(codeSet.abr, avm));
        dictionary.Add(codeSet.adc.aij(), new CodeEntry(codeSet.adc, bfk));
        dictionary.Add(codeSet.xv.aij(), new CodeEntry(codeSet.xv, ayg));
        dictionary.Add(codeSet.abt.aij(), new CodeEntry(codeSet.abt, awi));
        dictionary.Add(codeSet.adi.aij(), new CodeEntry(codeSet.adi, auz));
        // An exception from aij() or from the CodeEntry constructor propagates out of the method
        // in the same way. The half-filled dictionary is only a local, so it is dropped and never
        // reaches the caller.
        dictionary.Add(codeSet.yg.aij(), new CodeEntry(codeSet.yg, bbo));
        dictionary.Add(codeSet.aba.aij(), new CodeEntry(codeSet.aba, bgt));
        dictionary.Add(codeSet.adb.aij(), new CodeEntry(codeSet.adb, aus));
        dictionary.Add(codeSet.adg.aij(), new CodeEntry(codeSet.adg, azd));
        dictionary.Add(codeSet.zd.aij(), new CodeEntry(codeSet.zd, aux));
        dictionary.Add(codeSet.aam.aij(), new CodeEntry(codeSet.aam, avc));
        dictionary.Add(codeSet.adv.aij(), new CodeEntry(codeSet.adv, bck));
        dictionary.Add(codeSet.ado.aij(), new CodeEntry(codeSet.ado, bbx));
        dictionary.Add(codeSet.abj.aij(), new CodeEntry(codeSet.abj, bdc));
        dictionary.Add(codeSet.act.aij(), new CodeEntry(codeSet.act, aws));
        dictionary.Add(codeSet.adt.aij(), new CodeEntry(codeSet.adt, beb));
        dictionary.Add(codeSet.xe.aij(), new CodeEntry(codeSet.xe, bfy));
        dictionary.Add(codeSet.yk.aij(), new CodeEntry(codeSet.yk, bcm));
        dictionary.Add(codeSet.aae.aij(), new CodeEntry(codeSet.aae, ats));
        dictionary.Add(codeSet.abs.aij(), new CodeEntry(codeSet.abs, beq));
        dictionary.Add(codeSet.xx.aij(), new CodeEntry(codeSet.xx, aya));
        dictionary.Add(codeSet.aex.aij(), new CodeEntry(codeSet.aex, bbf));
        dictionary.Add(codeSet.yq.aij(), new CodeEntry(codeSet.yq, bbi));
        dictionary.Add(codeSet.aeb.aij(), new CodeEntry(codeSet.aeb, bca));
        dictionary.Add(codeSet.adz.aij(), new CodeEntry(codeSet.adz, bgi));
        dictionary.Add(codeSet.aen.aij(), new CodeEntry(codeSet.aen, azm));
        dictionary.Add(codeSet.aay.aij(), new CodeEntry(codeSet.aay, beu));
        dictionary.Add(codeSet.xu.aij(), new CodeEntry(codeSet.xu, bew));
        dictionary.Add(codeSet.aej.aij(), new CodeEntry(codeSet.aej, bgc));
        dictionary.Add(codeSet.zb.aij(), new CodeEntry(codeSet.zb, bav));
        dictionary.Add(codeSet.ach.aij(), new CodeEntry(codeSet.ach, atw));
        dictionary.Add(codeSet.acd.aij(), new CodeEntry(codeSet.acd, azo));
        dictionary.Add(codeSet.acc.aij(), new CodeEntry(codeSet.acc, awp));
        dictionary.Add(codeSet.adn.aij(), new CodeEntry(codeSet.adn, aun));
        dictionary.Add(codeSet.xj.aij(), new CodeEntry(codeSet.xj, awa));
        dictionary.Add(codeSet.acj.aij(), new CodeEntry(codeSet.acj, bgr));
        dictionary.Add(codeSet.aah.aij(), new CodeEntry(codeSet.aah, auo));
        dictionary.Add(codeSet.zu.aij(), new CodeEntry(codeSet.zu, auf));
        dictionary.Add(codeSet.zx.aij(), new CodeEntry(codeSet.zx, ayd));
        dictionary.Add(codeSet.za.aij(), new CodeEntry(codeSet.za, ben));
        dictionary.Add(codeSet.aai.aij(), new CodeEntry(codeSet.aai, bac));
        dictionary.Add(codeSet.acr.aij(), new CodeEntry(codeSet.acr, bdi));
        dictionary.Add(codeSet.yb.aij(), new CodeEntry(codeSet.yb, bgv));
        dictionary.Add(codeSet.xr.aij(), new CodeEntry(codeSet.xr, ayy));
        dictionary.Add(codeSet.aer.aij(), new CodeEntry(codeSet.aer, auj));
        dictionary.Add(codeSet.yw.aij(), new CodeEntry(codeSet.yw, bfu));
        dictionary.Add(codeSet.ael.aij(), new CodeEntry(codeSet.ael, bfv));
        dictionary.Add(codeSet.ys.aij(), new CodeEntry(codeSet.ys, bax));
        dictionary.Add(codeSet.xp.aij(), new CodeEntry(codeSet.xp, bbd));
        dictionary.Add(codeSet.abo.aij(), new CodeEntry(codeSet.abo, azg));
        dictionary.Add(codeSet.xi.aij(), new CodeEntry(codeSet.xi, ayl));
        dictionary.Add(codeSet.acf.aij(), new CodeEntry(codeSet.acf, bae));
        dictionary.Add(codeSet.aao.aij(), new CodeEntry(codeSet.aao, bcr));
        dictionary.Add(codeSet.aco.aij(), new CodeEntry(codeSet.aco, axh));
        dictionary.Add(codeSet.acb.aij(), new CodeEntry(codeSet.acb, azq));
        // Keys are fixed when aij() runs here. If a member's aij() would later return a different
        // number, tables already built keep the old key, and only a new call picks up the change.
        dictionary.Add(codeSet.acu.aij(), new CodeEntry(codeSet.acu, ayx));
        dictionary.Add(codeSet.yd.aij(), new CodeEntry(codeSet.yd, azk));
        dictionary.Add(codeSet.aeo.aij(), new CodeEntry(codeSet.aeo, axc));
        dictionary.Add(codeSet.yj.aij(), new CodeEntry(codeSet.yj, awl));
        dictionary.Add(codeSet.acn.aij(), new CodeEntry(codeSet.acn, auh));
        dictionary.Add(codeSet.aab.aij(), new CodeEntry(codeSet.aab, bdh));
        dictionary.Add(codeSet.xy.aij(), new CodeEntry(codeSet.xy, auc));
        dictionary.Add(codeSet.yi.aij(), new CodeEntry(codeSet.yi, awt));
        dictionary.Add(codeSet.xq.aij(), new CodeEntry(codeSet.xq, bet));
        dictionary.Add(codeSet.abn.aij(), new CodeEntry(codeSet.abn, bep));
        dictionary.Add(codeSet.xf.aij(), new CodeEntry(codeSet.xf, aym));
        dictionary.Add(codeSet.aed.aij(), new CodeEntry(codeSet.aed, bfi));
        dictionary.Add(codeSet.xg.aij(), new CodeEntry(codeSet.xg, bdk));
        dictionary.Add(codeSet.zz.aij(), new CodeEntry(codeSet.zz, ayn));
        dictionary.Add(codeSet.acm.aij(), new CodeEntry(codeSet.acm, bha));
        dictionary.Add(codeSet.yp.aij(), new CodeEntry(codeSet.yp, bfm));
        dictionary.Add(codeSet.zc.aij(), new CodeEntry(codeSet.zc, bcy));
        dictionary.Add(codeSet.xh.aij(), new CodeEntry(codeSet.xh, auv));
        dictionary.Add(codeSet.adf.aij(), new CodeEntry(codeSet.adf, bhb));
        dictionary.Add(codeSet.zt.aij(), new CodeEntry(codeSet.zt, bdu));
        dictionary.Add(codeSet.adj.aij(), new CodeEntry(codeSet.adj, bfd));
        dictionary.Add(codeSet.xo.aij(), new CodeEntry(codeSet.xo, axy));
        dictionary.Add(codeSet.ym.aij(), new CodeEntry(codeSet.ym, bch));
        dictionary.Add(codeSet.aal.aij(), new CodeEntry(codeSet.aal, awk));
        dictionary.Add(codeSet.adu.aij(), new CodeEntry(codeSet.adu, azn));
        dictionary.Add(codeSet.abw.aij(), new CodeEntry(codeSet.abw, bgy));
        dictionary.Add(codeSet.acq.aij(), new CodeEntry(codeSet.acq, atz));
        dictionary.Add(codeSet.zk.aij(), new CodeEntry(codeSet.zk, awy));
        dictionary.Add(codeSet.adx.aij(), new CodeEntry(codeSet.adx, azb));
        dictionary.Add(codeSet.abe.aij(), new CodeEntry(codeSet.abe, bgs));
        dictionary.Add(codeSet.zl.aij(), new CodeEntry(codeSet.zl, ber));
        dictionary.Add(codeSet.aek.aij(), new CodeEntry(codeSet.aek, avt));
        dictionary.Add(codeSet.zm.aij(), new CodeEntry(codeSet.zm, bcg));
        dictionary.Add(codeSet.xk.aij(), new CodeEntry(codeSet.xk, axw));
        dictionary.Add(codeSet.aci.aij(), new CodeEntry(codeSet.aci, avi));
        dictionary.Add(codeSet.aat.aij(), new CodeEntry(codeSet.aat, bdx));
        dictionary.Add(codeSet.aet.aij(), new CodeEntry(codeSet.aet, avx));
        dictionary.Add(codeSet.acw.aij(), new CodeEntry(codeSet.acw, bgd));
        dictionary.Add(codeSet.acv.aij(), new CodeEntry(codeSet.acv, bdn));
        dictionary.Add(codeSet.adl.aij(), new CodeEntry(codeSet.adl, avs));
        dictionary.Add(codeSet.acz.aij(), new CodeEntry(codeSet.acz, ayv));
        dictionary.Add(codeSet.yl.aij(), new CodeEntry(codeSet.yl, bhd));
        dictionary.Add(codeSet.wt.aij(), new CodeEntry(codeSet.wt, baf));
        dictionary.Add(codeSet.acx.aij(), new CodeEntry(codeSet.acx, bdq));
        dictionary.Add(codeSet.ww.aij(), new CodeEntry(codeSet.ww, avq));
        dictionary.Add(codeSet.zf.aij(), new CodeEntry(codeSet.zf, bfs));
        dictionary.Add(codeSet.zq.aij(), new CodeEntry(codeSet.zq, atu));
        dictionary.Add(codeSet.zw.aij(), new CodeEntry(codeSet.zw, axi));
        dictionary.Add(codeSet.abc.aij(), new CodeEntry(codeSet.abc, bdg));
        dictionary.Add(codeSet.xw.aij(), new CodeEntry(codeSet.xw, avk));
        dictionary.Add(codeSet.yx.aij(), new CodeEntry(codeSet.yx, bbr));
        dictionary.Add(codeSet.zr.aij(), new CodeEntry(codeSet.zr, awz));
        dictionary.Add(codeSet.wr.aij(), new CodeEntry(codeSet.wr, baz));
        // This is the last entry; with the first it makes 205 adds. Every Add either succeeds or
        // throws out of the method, so a table that is returned always holds exactly 205 entries
        // under 205 distinct keys.
        dictionary.Add(codeSet.adr.aij(), new CodeEntry(codeSet.adr, bat));
        // The caller takes ownership of the table, since no reference to it is kept here. The
        // caller may add or remove entries without affecting later builds. Changing the CodeSet
        // afterwards neither rebuilds nor re-keys this table.
        return dictionary;
    }
}
