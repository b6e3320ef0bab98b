/*
 * Builds the table that maps each opcode's integer code to an ez entry pairing that opcode with
 * the method that runs it. The single method bds reads each opcode from the bj argument, turns it
 * into an int key with akr(), and wraps the matching method in an fy instance. Those fy instances
 * are kept in fields of gb and created only while a field is still null, so repeated calls share
 * them instead of allocating new ones. Keys come from the argument and the wrapped methods from
 * the cached fields, and a repeated key makes the whole build throw.
 */
using System.Collections.Generic;

internal sealed partial class dje_q7PV5ZG2PJW4PXFGT29MLSKEPWM7YTJR6CMNT5E442RUUFC6ZB49A_ejd
{
	/// <summary>
	/// Returns a new dictionary on every call, holding 205 entries: 204 added through Register and
	/// one added directly. This method does not keep the dictionary anywhere, so the caller owns
	/// it; only the fy instances inside it are shared between calls, through the gb fields.
	/// </summary>
	private static Dictionary<int, ez> bds(bj opcodes)
	{
		// The capacity of 256 is above the 205 entries added below, so the table never grows while
		// it is filled; adding past 256 entries still works but causes a resize.
		Dictionary<int, ez> handlers = new Dictionary<int, ez>(256);

		// Keys each entry by the int from opcode.akr() and stores that same opcode in the ez
		// entry, so key and stored opcode agree for every entry made this way. Dictionary.Add
		// throws ArgumentException when two opcodes give the same akr() value, which ends the
		// build partway and returns no table.
		void Register(cv opcode, fy handler) => handlers.Add(opcode.akr(), new ez(opcode, handler));

		// Worked case of the caching: on the first call gb.bpv is null, so a new fy over bbt is
		// created, stored in gb.bpv and registered; on any later call gb.bpv is already set and
		// that same instance is registered again with no allocation.
		Register(opcodes.rl, gb.bpv ??= new fy(bbt));
		Register(opcodes.xc, gb.bpg ??= new fy(bhn));
		Register(opcodes.tw, gb.buu ??= new fy(blr));
		Register(opcodes.uw, gb.bqe ??= new fy(baz));
		Register(opcodes.uy, gb.bsx ??= new fy(bcs));
		Register(opcodes.uk, gb.bpq ??= new fy(blo));
		Register(opcodes.qo, gb.bqg ??= new fy(blu));
		Register(opcodes.va, gb.bpt ??= new fy(azj));
		Register(opcodes.ww, gb.boi ??= new fy(bdt));
		Register(opcodes.qq, gb.bqm ??= new fy(bdo));
		Register(opcodes.uq, gb.bri ??= new fy(bgg));
		Register(opcodes.ye, gb.btz ??= new fy(bar));
		Register(opcodes.ty, gb.bsw ??= new fy(bkf));
		Register(opcodes.tr, gb.brd ??= new fy(bhw));
		Register(opcodes.wz, gb.bse ??= new fy(bde));
		Register(opcodes.vx, gb.brm ??= new fy(bjm));
		Register(opcodes.wr, gb.bov ??= new fy(bfn));
		Register(opcodes.vo, gb.bvb ??= new fy(azh));
		Register(opcodes.rm, gb.bvd ??= new fy(biq));
		Register(opcodes.xk, gb.bum ??= new fy(bkz));
		Register(opcodes.vt, gb.bsa ??= new fy(bkq));
		Register(opcodes.rt, gb.brg ??= new fy(bbb));
		Register(opcodes.vi, gb.bvf ??= new fy(bkb));
		Register(opcodes.ql, gb.buj ??= new fy(azz));
		Register(opcodes.yh, gb.bpw ??= new fy(bfp));
		Register(opcodes.up, gb.bro ??= new fy(bin));
		Register(opcodes.sm, gb.bqy ??= new fy(bmi));
		Register(opcodes.wt, gb.boa ??= new fy(biy));
		Register(opcodes.xw, gb.bte ??= new fy(bgl));
		Register(opcodes.yo, gb.bsy ??= new fy(blx));
		Register(opcodes.xe, gb.brf ??= new fy(bml));
		Register(opcodes.xu, gb.btd ??= new fy(bhu));
		Register(opcodes.ss, gb.bqh ??= new fy(bio));
		Register(opcodes.rf, gb.box ??= new fy(bcz));
		Register(opcodes.rs, gb.bug ??= new fy(azr));
		Register(opcodes.ti, gb.bpx ??= new fy(bdn));
		Register(opcodes.xi, gb.bqp ??= new fy(bff));
		Register(opcodes.th, gb.bqn ??= new fy(bhf));
		Register(opcodes.xo, gb.bqc ??= new fy(bbx));
		Register(opcodes.sa, gb.bql ??= new fy(bhr));
		Register(opcodes.yk, gb.bpe ??= new fy(bhk));
		Register(opcodes.xh, gb.btf ??= new fy(baw));
		Register(opcodes.sz, gb.bsu ??= new fy(bbf));
		Register(opcodes.vn, gb.btn ??= new fy(bfy));
		Register(opcodes.tg, gb.bsf ??= new fy(bjd));
		Register(opcodes.wl, gb.bua ??= new fy(bmf));
		Register(opcodes.xz, gb.bpi ??= new fy(bho));
		Register(opcodes.yi, gb.btb ??= new fy(bhs));
		Register(opcodes.us, gb.bss ??= new fy(ble));
		Register(opcodes.ui, gb.bqd ??= new fy(bfw));
		Register(opcodes.ya, gb.bqs ??= new fy(bai));
		Register(opcodes.ud, gb.brz ??= new fy(bme));
		Register(opcodes.ve, gb.bsp ??= new fy(bhh));
		Register(opcodes.tt, gb.bvm ??= new fy(bmc));
		Register(opcodes.sh, gb.btp ??= new fy(blj));
		Register(opcodes.uj, gb.bvl ??= new fy(bjw));
		Register(opcodes.qr, gb.bvq ??= new fy(bey));
		Register(opcodes.vz, gb.btj ??= new fy(bcc));
		Register(opcodes.tz, gb.bpj ??= new fy(blh));
		Register(opcodes.wd, gb.brh ??= new fy(bdh));
		Register(opcodes.uz, gb.bpu ??= new fy(bmj));
		Register(opcodes.sg, gb.bpb ??= new fy(bgw));
		Register(opcodes.yq, gb.bof ??= new fy(bgk));
		Register(opcodes.tv, gb.bqw ??= new fy(bic));
		Register(opcodes.rg, gb.brl ??= new fy(bfa));
		Register(opcodes.xy, gb.bta ??= new fy(bas));
		Register(opcodes.sn, gb.bqz ??= new fy(bjt));
		Register(opcodes.uo, gb.brp ??= new fy(bki));
		Register(opcodes.to, gb.buc ??= new fy(bei));
		Register(opcodes.qv, gb.brc ??= new fy(bap));
		Register(opcodes.tl, gb.boz ??= new fy(bgh));
		Register(opcodes.xs, gb.bpr ??= new fy(blf));
		Register(opcodes.tc, gb.bpl ??= new fy(bes));
		Register(opcodes.qs, gb.bqv ??= new fy(bmv));
		Register(opcodes.vq, gb.buy ??= new fy(bib));
		Register(opcodes.qw, gb.bps ??= new fy(bdk));
		Register(opcodes.vf, gb.buo ??= new fy(bct));
		Register(opcodes.ta, gb.but ??= new fy(bgp));
		Register(opcodes.sk, gb.btx ??= new fy(bca));
		// uu gets its own entry here with bhe wrapped as beh; the entry added under wm's key
		// further down also carries uu, but with a different method, bcq.
		Register(opcodes.uu, gb.bvr ??= new fy(beh));
		Register(opcodes.qj, gb.bvn ??= new fy(beg));
		Register(opcodes.xx, gb.bux ??= new fy(bbh));
		Register(opcodes.vj, gb.boc ??= new fy(bbn));
		Register(opcodes.we, gb.btm ??= new fy(bgm));
		Register(opcodes.rv, gb.bok ??= new fy(azk));
		Register(opcodes.wi, gb.btw ??= new fy(bju));
		Register(opcodes.uc, gb.bsr ??= new fy(bab));
		Register(opcodes.ul, gb.bpz ??= new fy(bgj));
		Register(opcodes.rx, gb.bry ??= new fy(bky));
		Register(opcodes.vr, gb.boo ??= new fy(bfd));
		Register(opcodes.un, gb.bub ??= new fy(blv));
		Register(opcodes.vb, gb.bsm ??= new fy(bbj));
		Register(opcodes.qn, gb.buh ??= new fy(bep));
		Register(opcodes.qu, gb.brw ??= new fy(biu));
		Register(opcodes.vd, gb.bom ??= new fy(bcy));
		Register(opcodes.tb, gb.bra ??= new fy(bcl));
		Register(opcodes.vk, gb.bto ??= new fy(bbk));
		Register(opcodes.wv, gb.bsh ??= new fy(bli));
		Register(opcodes.ro, gb.bst ??= new fy(bee));
		Register(opcodes.vm, gb.bot ??= new fy(bcg));
		Register(opcodes.xa, gb.bpk ??= new fy(bax));
		Register(opcodes.rz, gb.bsg ??= new fy(bhm));
		Register(opcodes.ut, gb.bul ??= new fy(bmr));
		Register(opcodes.wu, gb.bva ??= new fy(baq));
		Register(opcodes.wy, gb.bpc ??= new fy(bfb));
		Register(opcodes.sw, gb.bog ??= new fy(bav));
		Register(opcodes.uf, gb.bsn ??= new fy(bba));
		Register(opcodes.xn, gb.bqt ??= new fy(bii));
		Register(opcodes.xg, gb.bpd ??= new fy(bhv));
		Register(opcodes.vc, gb.buq ??= new fy(bja));
		// Added without Register: the key comes from opcodes.wm.akr(), while the ez entry is built
		// with opcodes.uu and bcq, so looking up wm's code yields an entry whose stored opcode is
		// uu rather than wm.
		handlers.Add(opcodes.wm.akr(), new ez(opcodes.uu, gb.bvs ??= new fy(bcq)));
		// From here on entries go back through Register, so each key again matches the opcode
		// stored with it.
		Register(opcodes.xl, gb.bqi ??= new fy(bjz));
		Register(opcodes.qx, gb.boe ??= new fy(blw));
		Register(opcodes.sd, gb.bon ??= new fy(bik));
		Register(opcodes.tx, gb.buv ??= new fy(azq));
		Register(opcodes.vl, gb.btc ??= new fy(bko));
		Register(opcodes.rq, gb.bou ??= new fy(bdy));
		Register(opcodes.yp, gb.bpf ??= new fy(bhd));
		Register(opcodes.sj, gb.boh ??= new fy(bhg));
		Register(opcodes.xt, gb.bvo ??= new fy(bhy));
		Register(opcodes.xr, gb.bur ??= new fy(bmg));
		Register(opcodes.yf, gb.bsk ??= new fy(bfk));
		Register(opcodes.ur, gb.bsv ??= new fy(bks));
		Register(opcodes.rn, gb.brb ??= new fy(bku));
		Register(opcodes.yb, gb.bvt ??= new fy(bma));
		Register(opcodes.su, gb.bqo ??= new fy(bgt));
		Register(opcodes.wa, gb.bve ??= new fy(azu));
		Register(opcodes.vw, gb.bqj ??= new fy(bfm));
		Register(opcodes.vv, gb.bqf ??= new fy(bcn));
		Register(opcodes.xf, gb.brr ??= new fy(bal));
		Register(opcodes.rc, gb.bqq ??= new fy(bby));
		Register(opcodes.wc, gb.bsb ??= new fy(bmp));
		Register(opcodes.ua, gb.btq ??= new fy(bam));
		Register(opcodes.tn, gb.bol ??= new fy(bad));
		Register(opcodes.tq, gb.btr ??= new fy(beb));
		Register(opcodes.st, gb.bpm ??= new fy(bkl));
		Register(opcodes.ub, gb.bpp ??= new fy(bga));
		Register(opcodes.wk, gb.bvp ??= new fy(bjg));
		// When adding a line, give it a gb field that no other line uses: if the field is already
		// set, ??= hands back the existing instance and the new method is never wrapped, so the
		// new opcode would run another line's method.
		Register(opcodes.ru, gb.brq ??= new fy(bmt));
		Register(opcodes.rk, gb.buf ??= new fy(bew));
		Register(opcodes.yj, gb.bvg ??= new fy(bah));
		Register(opcodes.sp, gb.bqb ??= new fy(bls));
		Register(opcodes.yd, gb.bti ??= new fy(blt));
		Register(opcodes.sl, gb.bny ??= new fy(bgv));
		Register(opcodes.ri, gb.brt ??= new fy(bhb));
		Register(opcodes.vh, gb.bpo ??= new fy(bfe));
		Register(opcodes.rb, gb.btl ??= new fy(bej));
		Register(opcodes.vy, gb.bpn ??= new fy(bgc));
		Register(opcodes.uh, gb.btk ??= new fy(bip));
		Register(opcodes.wh, gb.bqr ??= new fy(bdf));
		Register(opcodes.vu, gb.bsz ??= new fy(bfo));
		Register(opcodes.wn, gb.bvu ??= new fy(bev));
		Register(opcodes.rw, gb.boy ??= new fy(bfi));
		Register(opcodes.yg, gb.btg ??= new fy(bda));
		Register(opcodes.sc, gb.btt ??= new fy(bcj));
		Register(opcodes.wg, gb.boj ??= new fy(baf));
		Register(opcodes.tu, gb.bty ??= new fy(bjf));
		Register(opcodes.rr, gb.bun ??= new fy(baa));
		Register(opcodes.sb, gb.brk ??= new fy(bcr));
		Register(opcodes.rj, gb.bru ??= new fy(bkr));
		Register(opcodes.vg, gb.bqk ??= new fy(bkn));
		Register(opcodes.qy, gb.bso ??= new fy(bek));
		Register(opcodes.xv, gb.brv ??= new fy(blg));
		Register(opcodes.qz, gb.bvk ??= new fy(bji));
		Register(opcodes.ts, gb.btv ??= new fy(bel));
		Register(opcodes.wf, gb.bpa ??= new fy(bmy));
		Register(opcodes.si, gb.bvi ??= new fy(blk));
		Register(opcodes.sv, gb.btu ??= new fy(biw));
		Register(opcodes.ra, gb.bsc ??= new fy(bat));
		Register(opcodes.wx, gb.bob ??= new fy(bmz));
		Register(opcodes.tm, gb.bud ??= new fy(bjs));
		Register(opcodes.xb, gb.bui ??= new fy(blb));
		Register(opcodes.rh, gb.bsl ??= new fy(bdw));
		Register(opcodes.sf, gb.bsd ??= new fy(bif));
		Register(opcodes.ue, gb.bvc ??= new fy(bci));
		Register(opcodes.xm, gb.buz ??= new fy(bfl));
		Register(opcodes.vp, gb.brn ??= new fy(bmw));
		Register(opcodes.wj, gb.bpy ??= new fy(azx));
		Register(opcodes.td, gb.bsi ??= new fy(bcw));
		Register(opcodes.xp, gb.bvh ??= new fy(bez));
		Register(opcodes.ux, gb.bph ??= new fy(bmq));
		Register(opcodes.te, gb.bow ??= new fy(bkp));
		Register(opcodes.yc, gb.bqa ??= new fy(bbr));
		Register(opcodes.tf, gb.bqu ??= new fy(bie));
		Register(opcodes.rd, gb.bnz ??= new fy(bdu));
		Register(opcodes.wb, gb.bus ??= new fy(bbg));
		Register(opcodes.um, gb.buw ??= new fy(bjv));
		Register(opcodes.yl, gb.bth ??= new fy(bbv));
		Register(opcodes.wp, gb.brj ??= new fy(bmb));
		Register(opcodes.wo, gb.bup ??= new fy(bjl));
		Register(opcodes.xd, gb.bue ??= new fy(bbq));
		Register(opcodes.ws, gb.bre ??= new fy(bet));
		Register(opcodes.se, gb.bor ??= new fy(bnb));
		Register(opcodes.qm, gb.bod ??= new fy(bgd));
		Register(opcodes.wq, gb.bsj ??= new fy(bjo));
		Register(opcodes.qp, gb.boq ??= new fy(bbo));
		Register(opcodes.sy, gb.bts ??= new fy(blq));
		Register(opcodes.tj, gb.brx ??= new fy(azs));
		Register(opcodes.tp, gb.bos ??= new fy(bdg));
		Register(opcodes.uv, gb.bsq ??= new fy(bje));
		Register(opcodes.rp, gb.bvj ??= new fy(bbi));
		Register(opcodes.sq, gb.bop ??= new fy(bhp));
		Register(opcodes.tk, gb.buk ??= new fy(bcx));
		Register(opcodes.qk, gb.bqx ??= new fy(bgx));
		// The order of these lines has no effect on lookups, since each entry is reached by its
		// key; it only decides which Add throws first when two opcodes share a key.
		Register(opcodes.xj, gb.brs ??= new fy(bgr));
		// The caller receives the table only after every Add has succeeded; if any Add threw, the
		// exception propagates and no partly filled table is returned.
		return handlers;
	}
}
