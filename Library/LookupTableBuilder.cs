/*
 * Builds a table from integer keys to LookupEntry values over 205 members of one SourceContext.
 * Each line reads a member of context and calls oa() on it for the key. It pairs the same member
 * with a LazyValue kept in a SharedCache slot. A slot is filled the first time its line runs and
 * is reused on later calls. Repeated builds therefore get a new dictionary and new LookupEntry
 * objects each time, while sharing the LazyValue objects already stored in the slots.
 */
using System.Collections.Generic;

internal sealed partial class LookupTableBuilder
{
    /// <summary>
    /// Every call returns a newly built dictionary, and nothing here keeps a reference to it, so
    /// the caller owns it. A normal return leaves exactly 205 entries, one per Add. Add does not
    /// overwrite: a key equal to an earlier one throws ArgumentException, the method ends without
    /// returning, and any slots filled before that point stay filled.
    /// </summary>
    private static Dictionary<int, LookupEntry> BuildLookup(SourceContext context)
    {
        // The initial capacity of 256 is above the 205 entries added below, so filling the table
        // needs no growth and rehash. Adding lines beyond 256 entries would still work but would
        // trigger a resize partway through the build.
        Dictionary<int, LookupEntry> dictionary = new Dictionary<int, LookupEntry>(256);
        // Each line follows the pattern traced here. context.xt.oa() is evaluated first and
        // becomes the key. Then Slot174 is read: if it is null, a new LazyValue built from cnb is
        // stored into it and used, and otherwise the stored one is used. Finally a LookupEntry
        // made from xt and that LazyValue is added. On a second call Slot174 is already set, so
        // new LazyValue(cnb) is not evaluated again.
        dictionary.Add(context.xt.oa(), new LookupEntry(context.xt, SharedCache.Slot174 ?? (SharedCache.Slot174 = new LazyValue(cnb))));
        // Slot numbers do not follow line order (Slot174, then Slot101, then Slot108), so the
        // pairing is only visible on each line. If one line's slot were changed to one that
        // another line names, both entries would share whichever LazyValue the earlier-running
        // line stored first, built from that line's identifier.
        dictionary.Add(context.abn.oa(), new LookupEntry(context.abn, SharedCache.Slot101 ?? (SharedCache.Slot101 = new LazyValue(cqk))));
        // The key depends only on ya.oa(), not on the slot or on cdx. Two members whose oa()
        // results are equal collide here even though their slots differ.
        dictionary.Add(context.ya.oa(), new LookupEntry(context.ya, SharedCache.Slot108 ?? (SharedCache.Slot108 = new LazyValue(cdx))));
        dictionary.Add(context.adh.oa(), new LookupEntry(context.adh, SharedCache.Slot140 ?? (SharedCache.Slot140 = new LazyValue(ckq))));
        // The parenthesised assignment evaluates to the LazyValue just stored. The same object
        // therefore lands both in Slot065 and in this entry without a second read of the slot.
        dictionary.Add(context.zm.oa(), new LookupEntry(context.zm, SharedCache.Slot065 ?? (SharedCache.Slot065 = new LazyValue(ckz))));
        dictionary.Add(context.adz.oa(), new LookupEntry(context.adz, SharedCache.Slot176 ?? (SharedCache.Slot176 = new LazyValue(cgu))));
        dictionary.Add(context.afs.oa(), new LookupEntry(context.afs, SharedCache.Slot040 ?? (SharedCache.Slot040 = new LazyValue(ciy))));
        // Slot001 is used on the eighth Add, so a slot's number says nothing about where its entry
        // falls in the build order. Lookups in the result go by key alone.
        dictionary.Add(context.adw.oa(), new LookupEntry(context.adw, SharedCache.Slot001 ?? (SharedCache.Slot001 = new LazyValue(cis))));
        dictionary.Add(context.abo.oa(), new LookupEntry(context.abo, SharedCache.Slot053 ?? (SharedCache.Slot053 = new LazyValue(cko))));
        dictionary.Add(context.acf.oa(), new LookupEntry(context.acf, SharedCache.Slot132 ?? (SharedCache.Slot132 = new LazyValue(ckj))));
        dictionary.Add(context.abt.oa(), new LookupEntry(context.abt, SharedCache.Slot018 ?? (SharedCache.Slot018 = new LazyValue(ckk))));
        // Lookups in the result need the int that ye.oa() gives, not ye itself. ye is read a
        // second time on this line to be passed to the LookupEntry constructor, after the key has
        // been taken.
        dictionary.Add(context.ye.oa(), new LookupEntry(context.ye, SharedCache.Slot042 ?? (SharedCache.Slot042 = new LazyValue(cmi))));
        dictionary.Add(context.aax.oa(), new LookupEntry(context.aax, SharedCache.Slot171 ?? (SharedCache.Slot171 = new LazyValue(cer))));
        dictionary.Add(context.aez.oa(), new LookupEntry(context.aez, SharedCache.Slot145 ?? (SharedCache.Slot145 = new LazyValue(ckv))));
        dictionary.Add(context.aay.oa(), new LookupEntry(context.aay, SharedCache.Slot124 ?? (SharedCache.Slot124 = new LazyValue(clh))));
        dictionary.Add(context.abb.oa(), new LookupEntry(context.abb, SharedCache.Slot048 ?? (SharedCache.Slot048 = new LazyValue(cds))));
        dictionary.Add(context.yq.oa(), new LookupEntry(context.yq, SharedCache.Slot025 ?? (SharedCache.Slot025 = new LazyValue(chm))));
        dictionary.Add(context.adq.oa(), new LookupEntry(context.adq, SharedCache.Slot029 ?? (SharedCache.Slot029 = new LazyValue(ckd))));
        dictionary.Add(context.afr.oa(), new LookupEntry(context.afr, SharedCache.Slot031 ?? (SharedCache.Slot031 = new LazyValue(chp))));
        dictionary.Add(context.aae.oa(), new LookupEntry(context.aae, SharedCache.Slot149 ?? (SharedCache.Slot149 = new LazyValue(cop))));
        dictionary.Add(context.ach.oa(), new LookupEntry(context.ach, SharedCache.Slot100 ?? (SharedCache.Slot100 = new LazyValue(cef))));
        // Because Slot153 outlives the call, the entry for yy in a second dictionary gets the same
        // LazyValue object as the first dictionary's entry. Anything that LazyValue holds is then
        // seen through both tables.
        dictionary.Add(context.yy.oa(), new LookupEntry(context.yy, SharedCache.Slot153 ?? (SharedCache.Slot153 = new LazyValue(cia))));
        dictionary.Add(context.aep.oa(), new LookupEntry(context.aep, SharedCache.Slot191 ?? (SharedCache.Slot191 = new LazyValue(cim))));
        dictionary.Add(context.aaz.oa(), new LookupEntry(context.aaz, SharedCache.Slot122 ?? (SharedCache.Slot122 = new LazyValue(cei))));
        dictionary.Add(context.zd.oa(), new LookupEntry(context.zd, SharedCache.Slot169 ?? (SharedCache.Slot169 = new LazyValue(clt))));
        dictionary.Add(context.zx.oa(), new LookupEntry(context.zx, SharedCache.Slot075 ?? (SharedCache.Slot075 = new LazyValue(ckr))));
        dictionary.Add(context.acz.oa(), new LookupEntry(context.acz, SharedCache.Slot150 ?? (SharedCache.Slot150 = new LazyValue(clm))));
        dictionary.Add(context.yr.oa(), new LookupEntry(context.yr, SharedCache.Slot034 ?? (SharedCache.Slot034 = new LazyValue(cdy))));
        dictionary.Add(context.ael.oa(), new LookupEntry(context.ael, SharedCache.Slot095 ?? (SharedCache.Slot095 = new LazyValue(cge))));
        dictionary.Add(context.abe.oa(), new LookupEntry(context.abe, SharedCache.Slot024 ?? (SharedCache.Slot024 = new LazyValue(cje))));
        dictionary.Add(context.aap.oa(), new LookupEntry(context.aap, SharedCache.Slot082 ?? (SharedCache.Slot082 = new LazyValue(cgw))));
        dictionary.Add(context.zq.oa(), new LookupEntry(context.zq, SharedCache.Slot076 ?? (SharedCache.Slot076 = new LazyValue(cqx))));
        dictionary.Add(context.zr.oa(), new LookupEntry(context.zr, SharedCache.Slot141 ?? (SharedCache.Slot141 = new LazyValue(cmz))));
        // All keys and members come from the one context argument, but the slots do not. Building
        // from a different context gives new keys and members, yet it reuses every LazyValue
        // already stored, such as the one in Slot156 here.
        dictionary.Add(context.abv.oa(), new LookupEntry(context.abv, SharedCache.Slot156 ?? (SharedCache.Slot156 = new LazyValue(cjm))));
        dictionary.Add(context.afm.oa(), new LookupEntry(context.afm, SharedCache.Slot106 ?? (SharedCache.Slot106 = new LazyValue(chq))));
        dictionary.Add(context.aeu.oa(), new LookupEntry(context.aeu, SharedCache.Slot181 ?? (SharedCache.Slot181 = new LazyValue(chf))));
        dictionary.Add(context.zj.oa(), new LookupEntry(context.zj, SharedCache.Slot172 ?? (SharedCache.Slot172 = new LazyValue(coy))));
        dictionary.Add(context.ada.oa(), new LookupEntry(context.ada, SharedCache.Slot178 ?? (SharedCache.Slot178 = new LazyValue(cdz))));
        dictionary.Add(context.acg.oa(), new LookupEntry(context.acg, SharedCache.Slot096 ?? (SharedCache.Slot096 = new LazyValue(cee))));
        dictionary.Add(context.acc.oa(), new LookupEntry(context.acc, SharedCache.Slot084 ?? (SharedCache.Slot084 = new LazyValue(cio))));
        dictionary.Add(context.xu.oa(), new LookupEntry(context.xu, SharedCache.Slot090 ?? (SharedCache.Slot090 = new LazyValue(chd))));
        // Failure trace: if this Add threw on a duplicate key, Slot137 would already be set. The
        // arguments, including the ?? assignment, are evaluated before Add runs. Slots from the 41
        // earlier lines would also be set, and those on lines after this one would stay as they
        // were. The next call would then reuse the filled slots.
        dictionary.Add(context.aab.oa(), new LookupEntry(context.aab, SharedCache.Slot137 ?? (SharedCache.Slot137 = new LazyValue(cie))));
        dictionary.Add(context.xr.oa(), new LookupEntry(context.xr, SharedCache.Slot155 ?? (SharedCache.Slot155 = new LazyValue(cnp))));
        dictionary.Add(context.xn.oa(), new LookupEntry(context.xn, SharedCache.Slot133 ?? (SharedCache.Slot133 = new LazyValue(chl))));
        dictionary.Add(context.zl.oa(), new LookupEntry(context.zl, SharedCache.Slot083 ?? (SharedCache.Slot083 = new LazyValue(cfw))));
        dictionary.Add(context.acs.oa(), new LookupEntry(context.acs, SharedCache.Slot120 ?? (SharedCache.Slot120 = new LazyValue(cgk))));
        dictionary.Add(context.acq.oa(), new LookupEntry(context.acq, SharedCache.Slot195 ?? (SharedCache.Slot195 = new LazyValue(cra))));
        dictionary.Add(context.aao.oa(), new LookupEntry(context.aao, SharedCache.Slot077 ?? (SharedCache.Slot077 = new LazyValue(cmp))));
        dictionary.Add(context.zu.oa(), new LookupEntry(context.zu, SharedCache.Slot126 ?? (SharedCache.Slot126 = new LazyValue(cle))));
        // This is the 50th entry added.
        dictionary.Add(context.zk.oa(), new LookupEntry(context.zk, SharedCache.Slot165 ?? (SharedCache.Slot165 = new LazyValue(cho))));
        dictionary.Add(context.acx.oa(), new LookupEntry(context.acx, SharedCache.Slot117 ?? (SharedCache.Slot117 = new LazyValue(cgd))));
        dictionary.Add(context.abq.oa(), new LookupEntry(context.abq, SharedCache.Slot056 ?? (SharedCache.Slot056 = new LazyValue(cqo))));
        dictionary.Add(context.zi.oa(), new LookupEntry(context.zi, SharedCache.Slot006 ?? (SharedCache.Slot006 = new LazyValue(cqf))));
        dictionary.Add(context.abi.oa(), new LookupEntry(context.abi, SharedCache.Slot129 ?? (SharedCache.Slot129 = new LazyValue(ceq))));
        dictionary.Add(context.zt.oa(), new LookupEntry(context.zt, SharedCache.Slot030 ?? (SharedCache.Slot030 = new LazyValue(cpi))));
        dictionary.Add(context.adb.oa(), new LookupEntry(context.adb, SharedCache.Slot043 ?? (SharedCache.Slot043 = new LazyValue(cfu))));
        dictionary.Add(context.yt.oa(), new LookupEntry(context.yt, SharedCache.Slot088 ?? (SharedCache.Slot088 = new LazyValue(clw))));
        // cji is reached only while Slot066 is null. Once the slot is set, pointing this line at
        // another identifier has no effect on later calls in the same process, because the stored
        // LazyValue is used instead.
        dictionary.Add(context.aah.oa(), new LookupEntry(context.aah, SharedCache.Slot139 ?? (SharedCache.Slot139 = new LazyValue(cjy))));
        dictionary.Add(context.zw.oa(), new LookupEntry(context.zw, SharedCache.Slot066 ?? (SharedCache.Slot066 = new LazyValue(cji))));
        dictionary.Add(context.afn.oa(), new LookupEntry(context.afn, SharedCache.Slot164 ?? (SharedCache.Slot164 = new LazyValue(cju))));
        dictionary.Add(context.abu.oa(), new LookupEntry(context.abu, SharedCache.Slot130 ?? (SharedCache.Slot130 = new LazyValue(cny))));
        dictionary.Add(context.yw.oa(), new LookupEntry(context.yw, SharedCache.Slot201 ?? (SharedCache.Slot201 = new LazyValue(cmb))));
        dictionary.Add(context.aca.oa(), new LookupEntry(context.aca, SharedCache.Slot011 ?? (SharedCache.Slot011 = new LazyValue(cng))));
        dictionary.Add(context.abk.oa(), new LookupEntry(context.abk, SharedCache.Slot085 ?? (SharedCache.Slot085 = new LazyValue(cgz))));
        dictionary.Add(context.aec.oa(), new LookupEntry(context.aec, SharedCache.Slot103 ?? (SharedCache.Slot103 = new LazyValue(cfa))));
        dictionary.Add(context.za.oa(), new LookupEntry(context.za, SharedCache.Slot002 ?? (SharedCache.Slot002 = new LazyValue(cpt))));
        dictionary.Add(context.zh.oa(), new LookupEntry(context.zh, SharedCache.Slot180 ?? (SharedCache.Slot180 = new LazyValue(coa))));
        dictionary.Add(context.adc.oa(), new LookupEntry(context.adc, SharedCache.Slot200 ?? (SharedCache.Slot200 = new LazyValue(cod))));
        dictionary.Add(context.aak.oa(), new LookupEntry(context.aak, SharedCache.Slot063 ?? (SharedCache.Slot063 = new LazyValue(cqj))));
        dictionary.Add(context.afe.oa(), new LookupEntry(context.afe, SharedCache.Slot135 ?? (SharedCache.Slot135 = new LazyValue(cpn))));
        dictionary.Add(context.aaj.oa(), new LookupEntry(context.aaj, SharedCache.Slot013 ?? (SharedCache.Slot013 = new LazyValue(clf))));
        dictionary.Add(context.afa.oa(), new LookupEntry(context.afa, SharedCache.Slot049 ?? (SharedCache.Slot049 = new LazyValue(cmn))));
        dictionary.Add(context.aeh.oa(), new LookupEntry(context.aeh, SharedCache.Slot080 ?? (SharedCache.Slot080 = new LazyValue(cmm))));
        // A slot that is null on a first call is set during that call. After one complete build,
        // every slot named here is non-null, and later builds create no LazyValue at all.
        dictionary.Add(context.aaa.oa(), new LookupEntry(context.aaa, SharedCache.Slot205 ?? (SharedCache.Slot205 = new LazyValue(cic))));
        dictionary.Add(context.aei.oa(), new LookupEntry(context.aei, SharedCache.Slot098 ?? (SharedCache.Slot098 = new LazyValue(cqa))));
        dictionary.Add(context.yn.oa(), new LookupEntry(context.yn, SharedCache.Slot188 ?? (SharedCache.Slot188 = new LazyValue(ceh))));
        dictionary.Add(context.aev.oa(), new LookupEntry(context.aev, SharedCache.Slot158 ?? (SharedCache.Slot158 = new LazyValue(cfb))));
        dictionary.Add(context.afb.oa(), new LookupEntry(context.afb, SharedCache.Slot123 ?? (SharedCache.Slot123 = new LazyValue(cgo))));
        dictionary.Add(context.abz.oa(), new LookupEntry(context.abz, SharedCache.Slot054 ?? (SharedCache.Slot054 = new LazyValue(cdr))));
        dictionary.Add(context.aea.oa(), new LookupEntry(context.aea, SharedCache.Slot177 ?? (SharedCache.Slot177 = new LazyValue(cqb))));
        dictionary.Add(context.aac.oa(), new LookupEntry(context.aac, SharedCache.Slot192 ?? (SharedCache.Slot192 = new LazyValue(clj))));
        dictionary.Add(context.aat.oa(), new LookupEntry(context.aat, SharedCache.Slot072 ?? (SharedCache.Slot072 = new LazyValue(cgm))));
        dictionary.Add(context.ady.oa(), new LookupEntry(context.ady, SharedCache.Slot204 ?? (SharedCache.Slot204 = new LazyValue(cfn))));
        dictionary.Add(context.afp.oa(), new LookupEntry(context.afp, SharedCache.Slot148 ?? (SharedCache.Slot148 = new LazyValue(cqs))));
        dictionary.Add(context.aem.oa(), new LookupEntry(context.aem, SharedCache.Slot073 ?? (SharedCache.Slot073 = new LazyValue(cpk))));
        dictionary.Add(context.aeq.oa(), new LookupEntry(context.aeq, SharedCache.Slot071 ?? (SharedCache.Slot071 = new LazyValue(cjx))));
        dictionary.Add(context.zp.oa(), new LookupEntry(context.zp, SharedCache.Slot039 ?? (SharedCache.Slot039 = new LazyValue(clk))));
        dictionary.Add(context.aar.oa(), new LookupEntry(context.aar, SharedCache.Slot016 ?? (SharedCache.Slot016 = new LazyValue(cqu))));
        dictionary.Add(context.ys.oa(), new LookupEntry(context.ys, SharedCache.Slot033 ?? (SharedCache.Slot033 = new LazyValue(cgh))));
        dictionary.Add(context.afj.oa(), new LookupEntry(context.afj, SharedCache.Slot047 ?? (SharedCache.Slot047 = new LazyValue(cez))));
        dictionary.Add(context.abh.oa(), new LookupEntry(context.abh, SharedCache.Slot010 ?? (SharedCache.Slot010 = new LazyValue(cih))));
        dictionary.Add(context.aag.oa(), new LookupEntry(context.aag, SharedCache.Slot143 ?? (SharedCache.Slot143 = new LazyValue(civ))));
        dictionary.Add(context.afq.oa(), new LookupEntry(context.afq, SharedCache.Slot086 ?? (SharedCache.Slot086 = new LazyValue(cla))));
        dictionary.Add(context.afh.oa(), new LookupEntry(context.afh, SharedCache.Slot012 ?? (SharedCache.Slot012 = new LazyValue(cmf))));
        dictionary.Add(context.aex.oa(), new LookupEntry(context.aex, SharedCache.Slot044 ?? (SharedCache.Slot044 = new LazyValue(ckl))));
        dictionary.Add(context.adr.oa(), new LookupEntry(context.adr, SharedCache.Slot105 ?? (SharedCache.Slot105 = new LazyValue(ciw))));
        dictionary.Add(context.aet.oa(), new LookupEntry(context.aet, SharedCache.Slot064 ?? (SharedCache.Slot064 = new LazyValue(cgp))));
        dictionary.Add(context.aff.oa(), new LookupEntry(context.aff, SharedCache.Slot163 ?? (SharedCache.Slot163 = new LazyValue(cqn))));
        dictionary.Add(context.ze.oa(), new LookupEntry(context.ze, SharedCache.Slot074 ?? (SharedCache.Slot074 = new LazyValue(cql))));
        // This is the 100th entry added.
        dictionary.Add(context.adl.oa(), new LookupEntry(context.adl, SharedCache.Slot068 ?? (SharedCache.Slot068 = new LazyValue(cpb))));
        dictionary.Add(context.zc.oa(), new LookupEntry(context.zc, SharedCache.Slot050 ?? (SharedCache.Slot050 = new LazyValue(cqw))));
        dictionary.Add(context.adk.oa(), new LookupEntry(context.adk, SharedCache.Slot202 ?? (SharedCache.Slot202 = new LazyValue(cgi))));
        dictionary.Add(context.ade.oa(), new LookupEntry(context.ade, SharedCache.Slot023 ?? (SharedCache.Slot023 = new LazyValue(cqt))));
        dictionary.Add(context.yi.oa(), new LookupEntry(context.yi, SharedCache.Slot199 ?? (SharedCache.Slot199 = new LazyValue(cpp))));
        dictionary.Add(context.aaw.oa(), new LookupEntry(context.aaw, SharedCache.Slot166 ?? (SharedCache.Slot166 = new LazyValue(cmd))));
        dictionary.Add(context.aba.oa(), new LookupEntry(context.aba, SharedCache.Slot194 ?? (SharedCache.Slot194 = new LazyValue(cns))));
        dictionary.Add(context.yg.oa(), new LookupEntry(context.yg, SharedCache.Slot017 ?? (SharedCache.Slot017 = new LazyValue(cpg))));
        dictionary.Add(context.aeb.oa(), new LookupEntry(context.aeb, SharedCache.Slot151 ?? (SharedCache.Slot151 = new LazyValue(cpz))));
        dictionary.Add(context.acl.oa(), new LookupEntry(context.acl, SharedCache.Slot061 ?? (SharedCache.Slot061 = new LazyValue(cjv))));
        dictionary.Add(context.abj.oa(), new LookupEntry(context.abj, SharedCache.Slot037 ?? (SharedCache.Slot037 = new LazyValue(cdu))));
        dictionary.Add(context.adi.oa(), new LookupEntry(context.adi, SharedCache.Slot111 ?? (SharedCache.Slot111 = new LazyValue(cnz))));
        // The dictionary stays a local until the return, so no other code can look up a partly
        // built table. A build that throws partway is simply dropped.
        dictionary.Add(context.xy.oa(), new LookupEntry(context.xy, SharedCache.Slot134 ?? (SharedCache.Slot134 = new LazyValue(col))));
        dictionary.Add(context.aew.oa(), new LookupEntry(context.aew, SharedCache.Slot197 ?? (SharedCache.Slot197 = new LazyValue(cew))));
        dictionary.Add(context.zo.oa(), new LookupEntry(context.zo, SharedCache.Slot118 ?? (SharedCache.Slot118 = new LazyValue(cnh))));
        dictionary.Add(context.adj.oa(), new LookupEntry(context.adj, SharedCache.Slot091 ?? (SharedCache.Slot091 = new LazyValue(clo))));
        dictionary.Add(context.ack.oa(), new LookupEntry(context.ack, SharedCache.Slot196 ?? (SharedCache.Slot196 = new LazyValue(cpo))));
        dictionary.Add(context.yp.oa(), new LookupEntry(context.yp, SharedCache.Slot203 ?? (SharedCache.Slot203 = new LazyValue(cox))));
        dictionary.Add(context.yb.oa(), new LookupEntry(context.yb, SharedCache.Slot081 ?? (SharedCache.Slot081 = new LazyValue(ckt))));
        dictionary.Add(context.yh.oa(), new LookupEntry(context.yh, SharedCache.Slot110 ?? (SharedCache.Slot110 = new LazyValue(cmo))));
        dictionary.Add(context.abx.oa(), new LookupEntry(context.abx, SharedCache.Slot041 ?? (SharedCache.Slot041 = new LazyValue(cfc))));
        dictionary.Add(context.aen.oa(), new LookupEntry(context.aen, SharedCache.Slot114 ?? (SharedCache.Slot114 = new LazyValue(cfm))));
        dictionary.Add(context.afk.oa(), new LookupEntry(context.afk, SharedCache.Slot046 ?? (SharedCache.Slot046 = new LazyValue(cfo))));
        dictionary.Add(context.aes.oa(), new LookupEntry(context.aes, SharedCache.Slot183 ?? (SharedCache.Slot183 = new LazyValue(cga))));
        dictionary.Add(context.adm.oa(), new LookupEntry(context.adm, SharedCache.Slot125 ?? (SharedCache.Slot125 = new LazyValue(coe))));
        dictionary.Add(context.aej.oa(), new LookupEntry(context.aej, SharedCache.Slot003 ?? (SharedCache.Slot003 = new LazyValue(cgl))));
        dictionary.Add(context.yv.oa(), new LookupEntry(context.yv, SharedCache.Slot051 ?? (SharedCache.Slot051 = new LazyValue(cni))));
        // Exceptions stop the build at different points. If zf.oa() throws, Slot162 has not been
        // read yet and stays as it was. If the LookupEntry constructor or Add throws, Slot162 has
        // already been filled.
        dictionary.Add(context.zf.oa(), new LookupEntry(context.zf, SharedCache.Slot162 ?? (SharedCache.Slot162 = new LazyValue(cme))));
        dictionary.Add(context.zs.oa(), new LookupEntry(context.zs, SharedCache.Slot190 ?? (SharedCache.Slot190 = new LazyValue(cml))));
        dictionary.Add(context.aeo.oa(), new LookupEntry(context.aeo, SharedCache.Slot127 ?? (SharedCache.Slot127 = new LazyValue(cmt))));
        dictionary.Add(context.ym.oa(), new LookupEntry(context.ym, SharedCache.Slot193 ?? (SharedCache.Slot193 = new LazyValue(cqd))));
        dictionary.Add(context.abl.oa(), new LookupEntry(context.abl, SharedCache.Slot060 ?? (SharedCache.Slot060 = new LazyValue(ckw))));
        dictionary.Add(context.adt.oa(), new LookupEntry(context.adt, SharedCache.Slot184 ?? (SharedCache.Slot184 = new LazyValue(cms))));
        dictionary.Add(context.xz.oa(), new LookupEntry(context.xz, SharedCache.Slot055 ?? (SharedCache.Slot055 = new LazyValue(cki))));
        dictionary.Add(context.acr.oa(), new LookupEntry(context.acr, SharedCache.Slot102 ?? (SharedCache.Slot102 = new LazyValue(cph))));
        dictionary.Add(context.aef.oa(), new LookupEntry(context.aef, SharedCache.Slot004 ?? (SharedCache.Slot004 = new LazyValue(cig))));
        dictionary.Add(context.acd.oa(), new LookupEntry(context.acd, SharedCache.Slot142 ?? (SharedCache.Slot142 = new LazyValue(ckp))));
        dictionary.Add(context.yz.oa(), new LookupEntry(context.yz, SharedCache.Slot109 ?? (SharedCache.Slot109 = new LazyValue(chi))));
        dictionary.Add(context.aaf.oa(), new LookupEntry(context.aaf, SharedCache.Slot079 ?? (SharedCache.Slot079 = new LazyValue(cgn))));
        dictionary.Add(context.abr.oa(), new LookupEntry(context.abr, SharedCache.Slot058 ?? (SharedCache.Slot058 = new LazyValue(cgy))));
        dictionary.Add(context.zv.oa(), new LookupEntry(context.zv, SharedCache.Slot167 ?? (SharedCache.Slot167 = new LazyValue(cma))));
        dictionary.Add(context.afi.oa(), new LookupEntry(context.afi, SharedCache.Slot089 ?? (SharedCache.Slot089 = new LazyValue(ced))));
        dictionary.Add(context.yf.oa(), new LookupEntry(context.yf, SharedCache.Slot038 ?? (SharedCache.Slot038 = new LazyValue(cfj))));
        dictionary.Add(context.acp.oa(), new LookupEntry(context.acp, SharedCache.Slot168 ?? (SharedCache.Slot168 = new LazyValue(cid))));
        dictionary.Add(context.adn.oa(), new LookupEntry(context.adn, SharedCache.Slot121 ?? (SharedCache.Slot121 = new LazyValue(cfd))));
        dictionary.Add(context.abw.oa(), new LookupEntry(context.abw, SharedCache.Slot144 ?? (SharedCache.Slot144 = new LazyValue(clb))));
        dictionary.Add(context.aey.oa(), new LookupEntry(context.aey, SharedCache.Slot173 ?? (SharedCache.Slot173 = new LazyValue(cfe))));
        dictionary.Add(context.adx.oa(), new LookupEntry(context.adx, SharedCache.Slot115 ?? (SharedCache.Slot115 = new LazyValue(cpl))));
        dictionary.Add(context.acu.oa(), new LookupEntry(context.acu, SharedCache.Slot131 ?? (SharedCache.Slot131 = new LazyValue(cqp))));
        dictionary.Add(context.afg.oa(), new LookupEntry(context.afg, SharedCache.Slot062 ?? (SharedCache.Slot062 = new LazyValue(cex))));
        // This is the 150th entry added.
        dictionary.Add(context.aed.oa(), new LookupEntry(context.aed, SharedCache.Slot057 ?? (SharedCache.Slot057 = new LazyValue(cmu))));
        dictionary.Add(context.aas.oa(), new LookupEntry(context.aas, SharedCache.Slot112 ?? (SharedCache.Slot112 = new LazyValue(chr))));
        dictionary.Add(context.xx.oa(), new LookupEntry(context.xx, SharedCache.Slot067 ?? (SharedCache.Slot067 = new LazyValue(cqc))));
        dictionary.Add(context.afo.oa(), new LookupEntry(context.afo, SharedCache.Slot185 ?? (SharedCache.Slot185 = new LazyValue(cec))));
        dictionary.Add(context.adf.oa(), new LookupEntry(context.adf, SharedCache.Slot170 ?? (SharedCache.Slot170 = new LazyValue(cfz))));
        dictionary.Add(context.aai.oa(), new LookupEntry(context.aai, SharedCache.Slot093 ?? (SharedCache.Slot093 = new LazyValue(cps))));
        dictionary.Add(context.yx.oa(), new LookupEntry(context.yx, SharedCache.Slot175 ?? (SharedCache.Slot175 = new LazyValue(cfq))));
        dictionary.Add(context.acw.oa(), new LookupEntry(context.acw, SharedCache.Slot069 ?? (SharedCache.Slot069 = new LazyValue(cek))));
        dictionary.Add(context.aam.oa(), new LookupEntry(context.aam, SharedCache.Slot128 ?? (SharedCache.Slot128 = new LazyValue(cnl))));
        dictionary.Add(context.zz.oa(), new LookupEntry(context.zz, SharedCache.Slot035 ?? (SharedCache.Slot035 = new LazyValue(cjr))));
        dictionary.Add(context.xw.oa(), new LookupEntry(context.xw, SharedCache.Slot007 ?? (SharedCache.Slot007 = new LazyValue(cjl))));
        dictionary.Add(context.abp.oa(), new LookupEntry(context.abp, SharedCache.Slot045 ?? (SharedCache.Slot045 = new LazyValue(cjg))));
        // No line reads a value added by another line, so lines can be moved. Order matters in two
        // cases. It decides which Add throws first when keys repeat. Where two lines name the same
        // slot, it decides which identifier builds their shared LazyValue.
        dictionary.Add(context.adv.oa(), new LookupEntry(context.adv, SharedCache.Slot154 ?? (SharedCache.Slot154 = new LazyValue(cll))));
        dictionary.Add(context.aad.oa(), new LookupEntry(context.aad, SharedCache.Slot070 ?? (SharedCache.Slot070 = new LazyValue(cev))));
        dictionary.Add(context.yd.oa(), new LookupEntry(context.yd, SharedCache.Slot052 ?? (SharedCache.Slot052 = new LazyValue(cjp))));
        dictionary.Add(context.zg.oa(), new LookupEntry(context.zg, SharedCache.Slot026 ?? (SharedCache.Slot026 = new LazyValue(cqe))));
        dictionary.Add(context.aee.oa(), new LookupEntry(context.aee, SharedCache.Slot021 ?? (SharedCache.Slot021 = new LazyValue(crh))));
        dictionary.Add(context.xq.oa(), new LookupEntry(context.xq, SharedCache.Slot059 ?? (SharedCache.Slot059 = new LazyValue(cgt))));
        dictionary.Add(context.aby.oa(), new LookupEntry(context.aby, SharedCache.Slot113 ?? (SharedCache.Slot113 = new LazyValue(cjj))));
        dictionary.Add(context.afl.oa(), new LookupEntry(context.afl, SharedCache.Slot099 ?? (SharedCache.Slot099 = new LazyValue(cen))));
        dictionary.Add(context.abs.oa(), new LookupEntry(context.abs, SharedCache.Slot009 ?? (SharedCache.Slot009 = new LazyValue(ckg))));
        dictionary.Add(context.aal.oa(), new LookupEntry(context.aal, SharedCache.Slot022 ?? (SharedCache.Slot022 = new LazyValue(cjz))));
        dictionary.Add(context.abg.oa(), new LookupEntry(context.abg, SharedCache.Slot008 ?? (SharedCache.Slot008 = new LazyValue(cpw))));
        dictionary.Add(context.aci.oa(), new LookupEntry(context.aci, SharedCache.Slot087 ?? (SharedCache.Slot087 = new LazyValue(cdo))));
        dictionary.Add(context.zn.oa(), new LookupEntry(context.zn, SharedCache.Slot189 ?? (SharedCache.Slot189 = new LazyValue(cjq))));
        dictionary.Add(context.acj.oa(), new LookupEntry(context.acj, SharedCache.Slot015 ?? (SharedCache.Slot015 = new LazyValue(ciq))));
        dictionary.Add(context.aan.oa(), new LookupEntry(context.aan, SharedCache.Slot020 ?? (SharedCache.Slot020 = new LazyValue(chn))));
        // The LookupEntry made here is a new object on every call, even though the LazyValue from
        // Slot107 is reused. Entries in two returned dictionaries are distinct objects that share
        // that LazyValue.
        dictionary.Add(context.afc.oa(), new LookupEntry(context.afc, SharedCache.Slot107 ?? (SharedCache.Slot107 = new LazyValue(cmq))));
        dictionary.Add(context.adg.oa(), new LookupEntry(context.adg, SharedCache.Slot187 ?? (SharedCache.Slot187 = new LazyValue(cep))));
        dictionary.Add(context.ado.oa(), new LookupEntry(context.ado, SharedCache.Slot179 ?? (SharedCache.Slot179 = new LazyValue(coc))));
        dictionary.Add(context.afv.oa(), new LookupEntry(context.afv, SharedCache.Slot147 ?? (SharedCache.Slot147 = new LazyValue(cob))));
        dictionary.Add(context.ace.oa(), new LookupEntry(context.ace, SharedCache.Slot094 ?? (SharedCache.Slot094 = new LazyValue(chc))));
        dictionary.Add(context.adu.oa(), new LookupEntry(context.adu, SharedCache.Slot104 ?? (SharedCache.Slot104 = new LazyValue(cmc))));
        dictionary.Add(context.adp.oa(), new LookupEntry(context.adp, SharedCache.Slot032 ?? (SharedCache.Slot032 = new LazyValue(cnd))));
        dictionary.Add(context.aer.oa(), new LookupEntry(context.aer, SharedCache.Slot152 ?? (SharedCache.Slot152 = new LazyValue(cmw))));
        dictionary.Add(context.yu.oa(), new LookupEntry(context.yu, SharedCache.Slot136 ?? (SharedCache.Slot136 = new LazyValue(cnm))));
        dictionary.Add(context.zb.oa(), new LookupEntry(context.zb, SharedCache.Slot014 ?? (SharedCache.Slot014 = new LazyValue(clr))));
        dictionary.Add(context.aav.oa(), new LookupEntry(context.aav, SharedCache.Slot159 ?? (SharedCache.Slot159 = new LazyValue(cfl))));
        dictionary.Add(context.afd.oa(), new LookupEntry(context.afd, SharedCache.Slot146 ?? (SharedCache.Slot146 = new LazyValue(cpc))));
        dictionary.Add(context.acn.oa(), new LookupEntry(context.acn, SharedCache.Slot019 ?? (SharedCache.Slot019 = new LazyValue(cha))));
        dictionary.Add(context.acv.oa(), new LookupEntry(context.acv, SharedCache.Slot027 ?? (SharedCache.Slot027 = new LazyValue(clg))));
        dictionary.Add(context.ads.oa(), new LookupEntry(context.ads, SharedCache.Slot097 ?? (SharedCache.Slot097 = new LazyValue(cej))));
        // Keys need not be small or consecutive. Any int, including negative values, works because
        // the table is hashed rather than indexed by position.
        dictionary.Add(context.afu.oa(), new LookupEntry(context.afu, SharedCache.Slot119 ?? (SharedCache.Slot119 = new LazyValue(chw))));
        dictionary.Add(context.xo.oa(), new LookupEntry(context.xo, SharedCache.Slot160 ?? (SharedCache.Slot160 = new LazyValue(cok))));
        dictionary.Add(context.xp.oa(), new LookupEntry(context.xp, SharedCache.Slot138 ?? (SharedCache.Slot138 = new LazyValue(cog))));
        dictionary.Add(context.yo.oa(), new LookupEntry(context.yo, SharedCache.Slot036 ?? (SharedCache.Slot036 = new LazyValue(cfr))));
        dictionary.Add(context.abc.oa(), new LookupEntry(context.abc, SharedCache.Slot182 ?? (SharedCache.Slot182 = new LazyValue(cqh))));
        dictionary.Add(context.aaq.oa(), new LookupEntry(context.aaq, SharedCache.Slot028 ?? (SharedCache.Slot028 = new LazyValue(cmy))));
        dictionary.Add(context.yk.oa(), new LookupEntry(context.yk, SharedCache.Slot161 ?? (SharedCache.Slot161 = new LazyValue(chu))));
        dictionary.Add(context.aau.oa(), new LookupEntry(context.aau, SharedCache.Slot186 ?? (SharedCache.Slot186 = new LazyValue(cnq))));
        // This is the 200th entry added.
        dictionary.Add(context.aco.oa(), new LookupEntry(context.aco, SharedCache.Slot092 ?? (SharedCache.Slot092 = new LazyValue(cpe))));
        dictionary.Add(context.yc.oa(), new LookupEntry(context.yc, SharedCache.Slot116 ?? (SharedCache.Slot116 = new LazyValue(cnv))));
        dictionary.Add(context.xs.oa(), new LookupEntry(context.xs, SharedCache.Slot157 ?? (SharedCache.Slot157 = new LazyValue(cfp))));
        dictionary.Add(context.xv.oa(), new LookupEntry(context.xv, SharedCache.Slot005 ?? (SharedCache.Slot005 = new LazyValue(cke))));
        // A new line needs an oa() result distinct from all others, or every call throws at that
        // Add. It also needs its own slot unless it is meant to share a LazyValue, and its place
        // in the order only matters as noted above.
        dictionary.Add(context.abm.oa(), new LookupEntry(context.abm, SharedCache.Slot078 ?? (SharedCache.Slot078 = new LazyValue(cnu))));
        // This is the 205th and last entry, leaving 51 of the 256 requested places unused.
        dictionary.Add(context.acm.oa(), new LookupEntry(context.acm, SharedCache.Slot198 ?? (SharedCache.Slot198 = new LazyValue(cht))));
        // The table is returned as built, with no copy made. The slots written along the way stay
        // set after the method returns, for use by the next build.
        return dictionary;
    }
}
