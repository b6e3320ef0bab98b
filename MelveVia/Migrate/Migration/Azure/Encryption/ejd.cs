/*
 * Builds a lookup table from integer codes to ejd.eq entries, drawing both the keys and the paired
 * objects from one ct instance. Each key comes from calling sm() on a member of that instance, and
 * the value pairs a member of the same instance with an ejd.fx object. The ejd.fx objects are kept
 * in static fields of ejd.fw and created only when a field is still null, so later calls to bao
 * reuse them instead of building new ones. A new dictionary is returned on every call, so callers
 * never share one table through this method.
 */
using Azure.Security.KeyVault.Keys;
using Azure.Security.KeyVault.Keys.Cryptography;
using MelveVia.Migrate.Common.Encryption;

namespace MelveVia.Migrate.Migration.Azure.Encryption;
internal sealed partial class ejd
{
/// <summary>
/// Takes the ct instance and returns a fresh dictionary, preallocated for 256 entries so it does
/// not have to regrow while being filled. The collection initializer adds the entries one by one,
/// in the order they are written. Each `??=` on an ejd.fw field creates an ejd.fx around the named
/// method only when that field is null, and stores it for later calls. For example, the first call
/// fills ejd.fw.bnd with a new ejd.fx(ayp), and a second call reads that same object back. The
/// initializer adds entries with Add, so if two sm() results are equal, Add throws
/// ArgumentException and no dictionary is returned.
/// </summary>
private static System.Collections.Generic.Dictionary<int, ejd.eq> bao(ct @as) => new System.Collections.Generic.Dictionary<int, ejd.eq>(256)
{
{
@as.adv.sm(),
new ejd.eq(@as.adv, ejd.fw.bnd ??= new ejd.fx(ayp))
},
{
@as.ajm.sm(),
new ejd.eq(@as.ajm, ejd.fw.bmo ??= new ejd.fx(bej))
},
{
@as.agg.sm(),
new ejd.eq(@as.agg, ejd.fw.bsc ??= new ejd.fx(bin))
},
{
@as.ahg.sm(),
new ejd.eq(@as.ahg, ejd.fw.bnm ??= new ejd.fx(axv))
},
{
@as.ahi.sm(),
new ejd.eq(@as.ahi, ejd.fw.bqf ??= new ejd.fx(azo))
},
{
@as.agu.sm(),
new ejd.eq(@as.agu, ejd.fw.bmy ??= new ejd.fx(bik))
},
{
@as.acx.sm(),
new ejd.eq(@as.acx, ejd.fw.bno ??= new ejd.fx(biq))
},
{
@as.ahk.sm(),
new ejd.eq(@as.ahk, ejd.fw.bnb ??= new ejd.fx(awf))
},
{
@as.ajg.sm(),
new ejd.eq(@as.ajg, ejd.fw.blq ??= new ejd.fx(bap))
},
{
@as.acz.sm(),
new ejd.eq(@as.acz, ejd.fw.bnu ??= new ejd.fx(bak))
},
{
@as.aha.sm(),
new ejd.eq(@as.aha, ejd.fw.boq ??= new ejd.fx(bdc))
},
{
@as.ako.sm(),
new ejd.eq(@as.ako, ejd.fw.brh ??= new ejd.fx(axn))
},
{
@as.agi.sm(),
new ejd.eq(@as.agi, ejd.fw.bqe ??= new ejd.fx(bhb))
},
{
@as.agb.sm(),
new ejd.eq(@as.agb, ejd.fw.bol ??= new ejd.fx(bes))
},
{
@as.ajj.sm(),
new ejd.eq(@as.ajj, ejd.fw.bpm ??= new ejd.fx(baa))
},
{
@as.aih.sm(),
new ejd.eq(@as.aih, ejd.fw.bou ??= new ejd.fx(bgi))
},
{
@as.ajb.sm(),
new ejd.eq(@as.ajb, ejd.fw.bmd ??= new ejd.fx(bcj))
},
{
@as.ahy.sm(),
new ejd.eq(@as.ahy, ejd.fw.bsj ??= new ejd.fx(awd))
},
{
@as.adw.sm(),
new ejd.eq(@as.adw, ejd.fw.bsl ??= new ejd.fx(bfm))
},
{
@as.aju.sm(),
new ejd.eq(@as.aju, ejd.fw.bru ??= new ejd.fx(bhv))
},
{
@as.aid.sm(),
new ejd.eq(@as.aid, ejd.fw.bpi ??= new ejd.fx(bhm))
},
{
@as.aed.sm(),
new ejd.eq(@as.aed, ejd.fw.boo ??= new ejd.fx(axx))
},
{
@as.ahs.sm(),
new ejd.eq(@as.ahs, ejd.fw.bsn ??= new ejd.fx(bgx))
},
{
@as.acu.sm(),
new ejd.eq(@as.acu, ejd.fw.brr ??= new ejd.fx(awv))
},
{
@as.akr.sm(),
new ejd.eq(@as.akr, ejd.fw.bne ??= new ejd.fx(bcl))
},
{
@as.agz.sm(),
new ejd.eq(@as.agz, ejd.fw.bow ??= new ejd.fx(bfj))
},
{
@as.aew.sm(),
new ejd.eq(@as.aew, ejd.fw.bog ??= new ejd.fx(bje))
},
{
@as.ajd.sm(),
new ejd.eq(@as.ajd, ejd.fw.bli ??= new ejd.fx(bfu))
},
{
@as.akg.sm(),
new ejd.eq(@as.akg, ejd.fw.bqm ??= new ejd.fx(bdh))
},
{
@as.aky.sm(),
new ejd.eq(@as.aky, ejd.fw.bqg ??= new ejd.fx(bit))
},
{
@as.ajo.sm(),
new ejd.eq(@as.ajo, ejd.fw.bon ??= new ejd.fx(bjh))
},
{
@as.ake.sm(),
new ejd.eq(@as.ake, ejd.fw.bql ??= new ejd.fx(beq))
},
{
@as.afc.sm(),
new ejd.eq(@as.afc, ejd.fw.bnp ??= new ejd.fx(bfk))
},
{
@as.adp.sm(),
new ejd.eq(@as.adp, ejd.fw.bmf ??= new ejd.fx(azv))
},
{
@as.aec.sm(),
new ejd.eq(@as.aec, ejd.fw.bro ??= new ejd.fx(awn))
},
{
@as.afs.sm(),
new ejd.eq(@as.afs, ejd.fw.bnf ??= new ejd.fx(baj))
},
{
@as.ajs.sm(),
new ejd.eq(@as.ajs, ejd.fw.bnx ??= new ejd.fx(bcb))
},
{
@as.afr.sm(),
new ejd.eq(@as.afr, ejd.fw.bnv ??= new ejd.fx(beb))
},
{
@as.ajy.sm(),
new ejd.eq(@as.ajy, ejd.fw.bnk ??= new ejd.fx(ayt))
},
{
@as.aek.sm(),
new ejd.eq(@as.aek, ejd.fw.bnt ??= new ejd.fx(ben))
},
{
@as.aku.sm(),
new ejd.eq(@as.aku, ejd.fw.bmm ??= new ejd.fx(beg))
},
{
@as.ajr.sm(),
new ejd.eq(@as.ajr, ejd.fw.bqn ??= new ejd.fx(axs))
},
{
@as.afj.sm(),
new ejd.eq(@as.afj, ejd.fw.bqc ??= new ejd.fx(ayb))
},
{
@as.ahx.sm(),
new ejd.eq(@as.ahx, ejd.fw.bqv ??= new ejd.fx(bcu))
},
{
@as.afq.sm(),
new ejd.eq(@as.afq, ejd.fw.bpn ??= new ejd.fx(bfz))
},
{
@as.aiv.sm(),
new ejd.eq(@as.aiv, ejd.fw.bri ??= new ejd.fx(bjb))
},
{
@as.akj.sm(),
new ejd.eq(@as.akj, ejd.fw.bmq ??= new ejd.fx(bek))
},
{
@as.aks.sm(),
new ejd.eq(@as.aks, ejd.fw.bqj ??= new ejd.fx(beo))
},
{
@as.ahc.sm(),
new ejd.eq(@as.ahc, ejd.fw.bqa ??= new ejd.fx(bia))
},
{
@as.ags.sm(),
new ejd.eq(@as.ags, ejd.fw.bnl ??= new ejd.fx(bcs))
},
{
@as.akk.sm(),
new ejd.eq(@as.akk, ejd.fw.boa ??= new ejd.fx(axe))
},
{
@as.agn.sm(),
new ejd.eq(@as.agn, ejd.fw.bph ??= new ejd.fx(bja))
},
{
@as.aho.sm(),
new ejd.eq(@as.aho, ejd.fw.bpx ??= new ejd.fx(bed))
},
{
@as.agd.sm(),
new ejd.eq(@as.agd, ejd.fw.bsu ??= new ejd.fx(biy))
},
{
@as.aer.sm(),
new ejd.eq(@as.aer, ejd.fw.bqx ??= new ejd.fx(bif))
},
{
@as.agt.sm(),
new ejd.eq(@as.agt, ejd.fw.bst ??= new ejd.fx(bgs))
},
{
@as.ada.sm(),
new ejd.eq(@as.ada, ejd.fw.bsy ??= new ejd.fx(bbu))
},
{
@as.aij.sm(),
new ejd.eq(@as.aij, ejd.fw.bqr ??= new ejd.fx(ayy))
},
{
@as.agj.sm(),
new ejd.eq(@as.agj, ejd.fw.bmr ??= new ejd.fx(bid))
},
{
@as.ain.sm(),
new ejd.eq(@as.ain, ejd.fw.bop ??= new ejd.fx(bad))
},
{
@as.ahj.sm(),
new ejd.eq(@as.ahj, ejd.fw.bnc ??= new ejd.fx(bjf))
},
{
@as.aeq.sm(),
new ejd.eq(@as.aeq, ejd.fw.bmj ??= new ejd.fx(bds))
},
{
@as.ala.sm(),
new ejd.eq(@as.ala, ejd.fw.bln ??= new ejd.fx(bdg))
},
{
@as.agf.sm(),
new ejd.eq(@as.agf, ejd.fw.boe ??= new ejd.fx(bey))
},
{
@as.adq.sm(),
new ejd.eq(@as.adq, ejd.fw.bot ??= new ejd.fx(bbw))
},
{
@as.aki.sm(),
new ejd.eq(@as.aki, ejd.fw.bqi ??= new ejd.fx(axo))
},
{
@as.aex.sm(),
new ejd.eq(@as.aex, ejd.fw.boh ??= new ejd.fx(bgp))
},
{
@as.agy.sm(),
new ejd.eq(@as.agy, ejd.fw.box ??= new ejd.fx(bhe))
},
{
@as.afy.sm(),
new ejd.eq(@as.afy, ejd.fw.brk ??= new ejd.fx(bbe))
},
{
@as.adf.sm(),
new ejd.eq(@as.adf, ejd.fw.bok ??= new ejd.fx(axl))
},
{
@as.afv.sm(),
new ejd.eq(@as.afv, ejd.fw.bmh ??= new ejd.fx(bdd))
},
{
@as.akc.sm(),
new ejd.eq(@as.akc, ejd.fw.bmz ??= new ejd.fx(bib))
},
{
@as.afm.sm(),
new ejd.eq(@as.afm, ejd.fw.bmt ??= new ejd.fx(bbo))
},
{
@as.adb.sm(),
new ejd.eq(@as.adb, ejd.fw.bod ??= new ejd.fx(bjr))
},
{
@as.aia.sm(),
new ejd.eq(@as.aia, ejd.fw.bsg ??= new ejd.fx(bex))
},
{
@as.adg.sm(),
new ejd.eq(@as.adg, ejd.fw.bna ??= new ejd.fx(bag))
},
{
@as.ahp.sm(),
new ejd.eq(@as.ahp, ejd.fw.brw ??= new ejd.fx(azp))
},
{
@as.afk.sm(),
new ejd.eq(@as.afk, ejd.fw.bsb ??= new ejd.fx(bdl))
},
{
@as.aeu.sm(),
new ejd.eq(@as.aeu, ejd.fw.brf ??= new ejd.fx(ayw))
},
{
@as.ahe.sm(),
new ejd.eq(@as.ahe, ejd.fw.bsz ??= new ejd.fx(bbd))
},
{
@as.acs.sm(),
new ejd.eq(@as.acs, ejd.fw.bsv ??= new ejd.fx(bbc))
},
{
@as.akh.sm(),
new ejd.eq(@as.akh, ejd.fw.bsf ??= new ejd.fx(ayd))
},
{
@as.aht.sm(),
new ejd.eq(@as.aht, ejd.fw.blk ??= new ejd.fx(ayj))
},
{
@as.aio.sm(),
new ejd.eq(@as.aio, ejd.fw.bqu ??= new ejd.fx(bdi))
},
{
@as.aef.sm(),
new ejd.eq(@as.aef, ejd.fw.bls ??= new ejd.fx(awg))
},
{
@as.ais.sm(),
new ejd.eq(@as.ais, ejd.fw.bre ??= new ejd.fx(bgq))
},
{
@as.agm.sm(),
new ejd.eq(@as.agm, ejd.fw.bpz ??= new ejd.fx(awx))
},
{
@as.agv.sm(),
new ejd.eq(@as.agv, ejd.fw.bnh ??= new ejd.fx(bdf))
},
{
@as.aeh.sm(),
new ejd.eq(@as.aeh, ejd.fw.bpg ??= new ejd.fx(bhu))
},
{
@as.aib.sm(),
new ejd.eq(@as.aib, ejd.fw.blw ??= new ejd.fx(bbz))
},
{
@as.agx.sm(),
new ejd.eq(@as.agx, ejd.fw.brj ??= new ejd.fx(bir))
},
{
@as.ahl.sm(),
new ejd.eq(@as.ahl, ejd.fw.bpu ??= new ejd.fx(ayf))
},
{
@as.acw.sm(),
new ejd.eq(@as.acw, ejd.fw.brp ??= new ejd.fx(bbl))
},
{
@as.ade.sm(),
new ejd.eq(@as.ade, ejd.fw.bpe ??= new ejd.fx(bfq))
},
{
@as.ahn.sm(),
new ejd.eq(@as.ahn, ejd.fw.blu ??= new ejd.fx(azu))
},
{
@as.afl.sm(),
new ejd.eq(@as.afl, ejd.fw.boi ??= new ejd.fx(azh))
},
{
@as.ahu.sm(),
new ejd.eq(@as.ahu, ejd.fw.bqw ??= new ejd.fx(ayg))
},
{
@as.ajf.sm(),
new ejd.eq(@as.ajf, ejd.fw.bpp ??= new ejd.fx(bie))
},
{
@as.ady.sm(),
new ejd.eq(@as.ady, ejd.fw.bqb ??= new ejd.fx(bba))
},
{
@as.ahw.sm(),
new ejd.eq(@as.ahw, ejd.fw.bmb ??= new ejd.fx(azc))
},
{
@as.ajk.sm(),
new ejd.eq(@as.ajk, ejd.fw.bms ??= new ejd.fx(axt))
},
{
@as.aej.sm(),
new ejd.eq(@as.aej, ejd.fw.bpo ??= new ejd.fx(bei))
},
{
@as.ahd.sm(),
new ejd.eq(@as.ahd, ejd.fw.brt ??= new ejd.fx(bjn))
},
{
@as.aje.sm(),
new ejd.eq(@as.aje, ejd.fw.bsi ??= new ejd.fx(axm))
},
{
@as.aji.sm(),
new ejd.eq(@as.aji, ejd.fw.bmk ??= new ejd.fx(bbx))
},
{
@as.afg.sm(),
new ejd.eq(@as.afg, ejd.fw.blo ??= new ejd.fx(axr))
},
{
@as.agp.sm(),
new ejd.eq(@as.agp, ejd.fw.bpv ??= new ejd.fx(axw))
},
{
@as.ajx.sm(),
new ejd.eq(@as.ajx, ejd.fw.bob ??= new ejd.fx(bfe))
},
{
@as.ajq.sm(),
new ejd.eq(@as.ajq, ejd.fw.bml ??= new ejd.fx(ber))
},
{
@as.ahm.sm(),
new ejd.eq(@as.ahm, ejd.fw.bry ??= new ejd.fx(bfw))
},
{
@as.aiw.sm(),
new ejd.eq(@as.ahe, ejd.fw.bta ??= new ejd.fx(azm))
},
{
@as.ajv.sm(),
new ejd.eq(@as.ajv, ejd.fw.bnq ??= new ejd.fx(bgv))
},
{
@as.adh.sm(),
new ejd.eq(@as.adh, ejd.fw.blm ??= new ejd.fx(bis))
},
{
@as.aen.sm(),
new ejd.eq(@as.aen, ejd.fw.blv ??= new ejd.fx(bfg))
},
{
@as.agh.sm(),
new ejd.eq(@as.agh, ejd.fw.bsd ??= new ejd.fx(awm))
},
{
@as.ahv.sm(),
new ejd.eq(@as.ahv, ejd.fw.bqk ??= new ejd.fx(bhk))
},
{
@as.aea.sm(),
new ejd.eq(@as.aea, ejd.fw.bmc ??= new ejd.fx(bau))
},
{
@as.akz.sm(),
new ejd.eq(@as.akz, ejd.fw.bmn ??= new ejd.fx(bdz))
},
{
@as.aet.sm(),
new ejd.eq(@as.aet, ejd.fw.blp ??= new ejd.fx(bec))
},
{
@as.akd.sm(),
new ejd.eq(@as.akd, ejd.fw.bsw ??= new ejd.fx(beu))
},
{
@as.akb.sm(),
new ejd.eq(@as.akb, ejd.fw.brz ??= new ejd.fx(bjc))
},
{
@as.akp.sm(),
new ejd.eq(@as.akp, ejd.fw.bps ??= new ejd.fx(bcg))
},
{
@as.ahb.sm(),
new ejd.eq(@as.ahb, ejd.fw.bqd ??= new ejd.fx(bho))
},
{
@as.adx.sm(),
new ejd.eq(@as.adx, ejd.fw.boj ??= new ejd.fx(bhq))
},
{
@as.akl.sm(),
new ejd.eq(@as.akl, ejd.fw.btb ??= new ejd.fx(biw))
},
{
@as.afe.sm(),
new ejd.eq(@as.afe, ejd.fw.bnw ??= new ejd.fx(bdp))
},
{
@as.aik.sm(),
new ejd.eq(@as.aik, ejd.fw.bsm ??= new ejd.fx(awq))
},
{
@as.aig.sm(),
new ejd.eq(@as.aig, ejd.fw.bnr ??= new ejd.fx(bci))
},
{
@as.aif.sm(),
new ejd.eq(@as.aif, ejd.fw.bnn ??= new ejd.fx(azj))
},
{
@as.ajp.sm(),
new ejd.eq(@as.ajp, ejd.fw.boz ??= new ejd.fx(axh))
},
{
@as.adm.sm(),
new ejd.eq(@as.adm, ejd.fw.bny ??= new ejd.fx(ayu))
},
{
@as.aim.sm(),
new ejd.eq(@as.aim, ejd.fw.bpj ??= new ejd.fx(bjl))
},
{
@as.agk.sm(),
new ejd.eq(@as.agk, ejd.fw.bqy ??= new ejd.fx(axi))
},
{
@as.afx.sm(),
new ejd.eq(@as.afx, ejd.fw.blt ??= new ejd.fx(awz))
},
{
@as.aga.sm(),
new ejd.eq(@as.aga, ejd.fw.bqz ??= new ejd.fx(bax))
},
{
@as.afd.sm(),
new ejd.eq(@as.afd, ejd.fw.bmu ??= new ejd.fx(bhh))
},
{
@as.agl.sm(),
new ejd.eq(@as.agl, ejd.fw.bmx ??= new ejd.fx(bcw))
},
{
@as.aiu.sm(),
new ejd.eq(@as.aiu, ejd.fw.bsx ??= new ejd.fx(bgc))
},
{
@as.aee.sm(),
new ejd.eq(@as.aee, ejd.fw.boy ??= new ejd.fx(bjp))
},
{
@as.adu.sm(),
new ejd.eq(@as.adu, ejd.fw.brn ??= new ejd.fx(bbs))
},
{
@as.akt.sm(),
new ejd.eq(@as.akt, ejd.fw.bso ??= new ejd.fx(axd))
},
{
@as.aez.sm(),
new ejd.eq(@as.aez, ejd.fw.bnj ??= new ejd.fx(bio))
},
{
@as.akn.sm(),
new ejd.eq(@as.akn, ejd.fw.bqq ??= new ejd.fx(bip))
},
{
@as.aev.sm(),
new ejd.eq(@as.aev, ejd.fw.blg ??= new ejd.fx(bdr))
},
{
@as.ads.sm(),
new ejd.eq(@as.ads, ejd.fw.bpb ??= new ejd.fx(bdx))
},
{
@as.ahr.sm(),
new ejd.eq(@as.ahr, ejd.fw.bmw ??= new ejd.fx(bca))
},
{
@as.adl.sm(),
new ejd.eq(@as.adl, ejd.fw.bqt ??= new ejd.fx(bbf))
},
{
@as.aii.sm(),
new ejd.eq(@as.aii, ejd.fw.bmv ??= new ejd.fx(bcy))
},
{
@as.agr.sm(),
new ejd.eq(@as.agr, ejd.fw.bqs ??= new ejd.fx(bfl))
},
{
@as.air.sm(),
new ejd.eq(@as.air, ejd.fw.bnz ??= new ejd.fx(bab))
},
{
@as.aie.sm(),
new ejd.eq(@as.aie, ejd.fw.bqh ??= new ejd.fx(bck))
},
{
@as.aix.sm(),
new ejd.eq(@as.aix, ejd.fw.btc ??= new ejd.fx(bbr))
},
{
@as.aeg.sm(),
new ejd.eq(@as.aeg, ejd.fw.bmg ??= new ejd.fx(bce))
},
{
@as.akq.sm(),
new ejd.eq(@as.akq, ejd.fw.bqo ??= new ejd.fx(azw))
},
{
@as.aem.sm(),
new ejd.eq(@as.aem, ejd.fw.brb ??= new ejd.fx(azf))
},
{
@as.aiq.sm(),
new ejd.eq(@as.aiq, ejd.fw.blr ??= new ejd.fx(axb))
},
{
@as.age.sm(),
new ejd.eq(@as.age, ejd.fw.brg ??= new ejd.fx(bgb))
},
{
@as.aeb.sm(),
new ejd.eq(@as.aeb, ejd.fw.brv ??= new ejd.fx(aww))
},
{
@as.ael.sm(),
new ejd.eq(@as.ael, ejd.fw.bos ??= new ejd.fx(azn))
},
{
@as.adt.sm(),
new ejd.eq(@as.adt, ejd.fw.bpc ??= new ejd.fx(bhn))
},
{
@as.ahq.sm(),
new ejd.eq(@as.ahq, ejd.fw.bns ??= new ejd.fx(bhj))
},
{
@as.adi.sm(),
new ejd.eq(@as.adi, ejd.fw.bpw ??= new ejd.fx(bbg))
},
{
@as.akf.sm(),
new ejd.eq(@as.akf, ejd.fw.bpd ??= new ejd.fx(bic))
},
{
@as.adj.sm(),
new ejd.eq(@as.adj, ejd.fw.bss ??= new ejd.fx(bge))
},
{
@as.agc.sm(),
new ejd.eq(@as.agc, ejd.fw.brd ??= new ejd.fx(bbh))
},
{
@as.aip.sm(),
new ejd.eq(@as.aip, ejd.fw.bmi ??= new ejd.fx(bju))
},
{
@as.aes.sm(),
new ejd.eq(@as.aes, ejd.fw.bsq ??= new ejd.fx(big))
},
{
@as.aff.sm(),
new ejd.eq(@as.aff, ejd.fw.brc ??= new ejd.fx(bfs))
},
{
@as.adk.sm(),
new ejd.eq(@as.adk, ejd.fw.bpk ??= new ejd.fx(axp))
},
{
@as.ajh.sm(),
new ejd.eq(@as.ajh, ejd.fw.blj ??= new ejd.fx(bjv))
},
{
@as.afw.sm(),
new ejd.eq(@as.afw, ejd.fw.brl ??= new ejd.fx(bgo))
},
{
@as.ajl.sm(),
new ejd.eq(@as.ajl, ejd.fw.brq ??= new ejd.fx(bhx))
},
{
@as.adr.sm(),
new ejd.eq(@as.adr, ejd.fw.bpt ??= new ejd.fx(bas))
},
{
@as.aep.sm(),
new ejd.eq(@as.aep, ejd.fw.bpl ??= new ejd.fx(bfb))
},
{
@as.ago.sm(),
new ejd.eq(@as.ago, ejd.fw.bsk ??= new ejd.fx(aze))
},
{
@as.ajw.sm(),
new ejd.eq(@as.ajw, ejd.fw.bsh ??= new ejd.fx(bch))
},
{
@as.ahz.sm(),
new ejd.eq(@as.ahz, ejd.fw.bov ??= new ejd.fx(bjs))
},
{
@as.ait.sm(),
new ejd.eq(@as.ait, ejd.fw.bng ??= new ejd.fx(awt))
},
{
@as.afn.sm(),
new ejd.eq(@as.afn, ejd.fw.bpq ??= new ejd.fx(azs))
},
{
@as.ajz.sm(),
new ejd.eq(@as.ajz, ejd.fw.bsp ??= new ejd.fx(bbv))
},
{
@as.ahh.sm(),
new ejd.eq(@as.ahh, ejd.fw.bmp ??= new ejd.fx(bjm))
},
{
@as.afo.sm(),
new ejd.eq(@as.afo, ejd.fw.bme ??= new ejd.fx(bhl))
},
{
@as.akm.sm(),
new ejd.eq(@as.akm, ejd.fw.bni ??= new ejd.fx(ayn))
},
{
@as.afp.sm(),
new ejd.eq(@as.afp, ejd.fw.boc ??= new ejd.fx(bfa))
},
{
@as.adn.sm(),
new ejd.eq(@as.adn, ejd.fw.blh ??= new ejd.fx(baq))
},
{
@as.ail.sm(),
new ejd.eq(@as.ail, ejd.fw.bsa ??= new ejd.fx(ayc))
},
{
@as.agw.sm(),
new ejd.eq(@as.agw, ejd.fw.bse ??= new ejd.fx(bgr))
},
{
@as.akv.sm(),
new ejd.eq(@as.akv, ejd.fw.bqp ??= new ejd.fx(ayr))
},
{
@as.aiz.sm(),
new ejd.eq(@as.aiz, ejd.fw.bor ??= new ejd.fx(bix))
},
{
@as.aiy.sm(),
new ejd.eq(@as.aiy, ejd.fw.brx ??= new ejd.fx(bgh))
},
{
@as.ajn.sm(),
new ejd.eq(@as.ajn, ejd.fw.brm ??= new ejd.fx(aym))
},
{
@as.ajc.sm(),
new ejd.eq(@as.ajc, ejd.fw.bom ??= new ejd.fx(bbp))
},
{
@as.aeo.sm(),
new ejd.eq(@as.aeo, ejd.fw.blz ??= new ejd.fx(bjx))
},
{
@as.acv.sm(),
new ejd.eq(@as.acv, ejd.fw.bll ??= new ejd.fx(bcz))
},
{
@as.aja.sm(),
new ejd.eq(@as.aja, ejd.fw.bpr ??= new ejd.fx(bgk))
},
{
@as.acy.sm(),
new ejd.eq(@as.acy, ejd.fw.bly ??= new ejd.fx(ayk))
},
{
@as.afi.sm(),
new ejd.eq(@as.afi, ejd.fw.bra ??= new ejd.fx(bim))
},
{
@as.aft.sm(),
new ejd.eq(@as.aft, ejd.fw.bpf ??= new ejd.fx(awo))
},
{
@as.afz.sm(),
new ejd.eq(@as.afz, ejd.fw.bma ??= new ejd.fx(bac))
},
{
@as.ahf.sm(),
new ejd.eq(@as.ahf, ejd.fw.bpy ??= new ejd.fx(bga))
},
{
@as.adz.sm(),
new ejd.eq(@as.adz, ejd.fw.bsr ??= new ejd.fx(aye))
},
{
@as.afa.sm(),
new ejd.eq(@as.afa, ejd.fw.blx ??= new ejd.fx(bel))
},
{
@as.afu.sm(),
new ejd.eq(@as.afu, ejd.fw.brs ??= new ejd.fx(azt))
},
{
@as.act.sm(),
new ejd.eq(@as.act, ejd.fw.bof ??= new ejd.fx(bdt))
},
{
@as.ajt.sm(),
new ejd.eq(@as.ajt, ejd.fw.bpa ??= new ejd.fx(bdn))
}
};
}
