/*
 * Builds a dictionary from integer ids to TableEntry values, one for each of the 205 numbered
 * columns exposed by a RecordSet. Each entry is keyed by whatever the column's GetId returns and
 * pairs the column object with the handler method of the same numeric suffix. The work is a single
 * static pass: read a column, get its id, wrap the column and handler in a TableEntry, and insert.
 * No state is kept between calls, so every call produces a new, independent dictionary that
 * belongs to the caller.
 */
using System.Collections.Generic;

internal sealed partial class EntryTableBuilder
{
    /// <summary>
    /// Returns a complete table or throws; it never returns a partly filled one. The dictionary
    /// lives only in a local variable until the final return, so if any GetId call, TableEntry
    /// constructor or Add fails partway through, the entries built so far are dropped along with
    /// it. Being static, it can only reference handlers that need no EntryTableBuilder instance.
    /// </summary>
    private static Dictionary<int, TableEntry> BuildEntryTable(RecordSet records)
    {
        // 256 is above the 205 entries added below, so the dictionary never has to resize while it
        // fills. Adding more columns past 256 would still work, because Dictionary grows on its
        // own. The capacity only affects allocation, not lookups or results.
        Dictionary<int, TableEntry> fields = new Dictionary<int, TableEntry>(256);
        // If records is null, this first member access throws NullReferenceException before
        // anything is inserted. The arguments are evaluated left to right, so GetId runs before
        // the TableEntry is constructed. The key is the returned int, not the number in the
        // column's name.
        fields.Add(records.Column001.GetId(), new TableEntry(records.Column001, HandleColumn001));
        // Add, unlike the indexer setter, throws ArgumentException when the key is already present
        // instead of overwriting it. For example, if Column002 reported the same id as Column001,
        // this line would throw and the method would return nothing. A clash is reported at
        // whichever column comes later in this list.
        fields.Add(records.Column002.GetId(), new TableEntry(records.Column002, HandleColumn002));
        // The compiler only checks that HandleColumn003 can convert to the parameter type
        // TableEntry takes. It does not check that the handler's number matches the column's.
        // Pasting the wrong suffix here would compile and silently route column 3's entry to
        // another handler.
        fields.Add(records.Column003.GetId(), new TableEntry(records.Column003, HandleColumn003));
        fields.Add(records.Column004.GetId(), new TableEntry(records.Column004, HandleColumn004));
        // Each line builds a fresh TableEntry and a fresh delegate from the method group. No entry
        // object is shared between keys, even when two handlers do similar work.
        fields.Add(records.Column005.GetId(), new TableEntry(records.Column005, HandleColumn005));
        fields.Add(records.Column006.GetId(), new TableEntry(records.Column006, HandleColumn006));
        fields.Add(records.Column007.GetId(), new TableEntry(records.Column007, HandleColumn007));
        fields.Add(records.Column008.GetId(), new TableEntry(records.Column008, HandleColumn008));
        fields.Add(records.Column009.GetId(), new TableEntry(records.Column009, HandleColumn009));
        fields.Add(records.Column010.GetId(), new TableEntry(records.Column010, HandleColumn010));
        fields.Add(records.Column011.GetId(), new TableEntry(records.Column011, HandleColumn011));
        // GetId is called exactly once per column, and only here, while the table is built. The
        // int key is stored by value, so if a column would later report a different id, this
        // dictionary still files the entry under the old one.
        fields.Add(records.Column012.GetId(), new TableEntry(records.Column012, HandleColumn012));
        fields.Add(records.Column013.GetId(), new TableEntry(records.Column013, HandleColumn013));
        fields.Add(records.Column014.GetId(), new TableEntry(records.Column014, HandleColumn014));
        fields.Add(records.Column015.GetId(), new TableEntry(records.Column015, HandleColumn015));
        fields.Add(records.Column016.GetId(), new TableEntry(records.Column016, HandleColumn016));
        fields.Add(records.Column017.GetId(), new TableEntry(records.Column017, HandleColumn017));
        fields.Add(records.Column018.GetId(), new TableEntry(records.Column018, HandleColumn018));
        fields.Add(records.Column019.GetId(), new TableEntry(records.Column019, HandleColumn019));
        fields.Add(records.Column020.GetId(), new TableEntry(records.Column020, HandleColumn020));
        fields.Add(records.Column021.GetId(), new TableEntry(records.Column021, HandleColumn021));
        // Lookups go through the dictionary's hashing on the int key, so the position of a line in
        // this list has no effect on which entry a lookup by id returns. Order matters only for
        // which line reports a duplicate id.
        fields.Add(records.Column022.GetId(), new TableEntry(records.Column022, HandleColumn022));
        fields.Add(records.Column023.GetId(), new TableEntry(records.Column023, HandleColumn023));
        fields.Add(records.Column024.GetId(), new TableEntry(records.Column024, HandleColumn024));
        fields.Add(records.Column025.GetId(), new TableEntry(records.Column025, HandleColumn025));
        fields.Add(records.Column026.GetId(), new TableEntry(records.Column026, HandleColumn026));
        fields.Add(records.Column027.GetId(), new TableEntry(records.Column027, HandleColumn027));
        fields.Add(records.Column028.GetId(), new TableEntry(records.Column028, HandleColumn028));
        fields.Add(records.Column029.GetId(), new TableEntry(records.Column029, HandleColumn029));
        fields.Add(records.Column030.GetId(), new TableEntry(records.Column030, HandleColumn030));
        fields.Add(records.Column031.GetId(), new TableEntry(records.Column031, HandleColumn031));
        fields.Add(records.Column032.GetId(), new TableEntry(records.Column032, HandleColumn032));
        fields.Add(records.Column033.GetId(), new TableEntry(records.Column033, HandleColumn033));
        fields.Add(records.Column034.GetId(), new TableEntry(records.Column034, HandleColumn034));
        fields.Add(records.Column035.GetId(), new TableEntry(records.Column035, HandleColumn035));
        fields.Add(records.Column036.GetId(), new TableEntry(records.Column036, HandleColumn036));
        // Any int works as a key, including zero and negative values. Dictionary puts no range
        // limit on int keys, so ids do not have to be small or contiguous for this table to work.
        fields.Add(records.Column037.GetId(), new TableEntry(records.Column037, HandleColumn037));
        fields.Add(records.Column038.GetId(), new TableEntry(records.Column038, HandleColumn038));
        fields.Add(records.Column039.GetId(), new TableEntry(records.Column039, HandleColumn039));
        fields.Add(records.Column040.GetId(), new TableEntry(records.Column040, HandleColumn040));
        fields.Add(records.Column041.GetId(), new TableEntry(records.Column041, HandleColumn041));
        fields.Add(records.Column042.GetId(), new TableEntry(records.Column042, HandleColumn042));
        fields.Add(records.Column043.GetId(), new TableEntry(records.Column043, HandleColumn043));
        fields.Add(records.Column044.GetId(), new TableEntry(records.Column044, HandleColumn044));
        fields.Add(records.Column045.GetId(), new TableEntry(records.Column045, HandleColumn045));
        fields.Add(records.Column046.GetId(), new TableEntry(records.Column046, HandleColumn046));
        fields.Add(records.Column047.GetId(), new TableEntry(records.Column047, HandleColumn047));
        fields.Add(records.Column048.GetId(), new TableEntry(records.Column048, HandleColumn048));
        fields.Add(records.Column049.GetId(), new TableEntry(records.Column049, HandleColumn049));
        fields.Add(records.Column050.GetId(), new TableEntry(records.Column050, HandleColumn050));
        fields.Add(records.Column051.GetId(), new TableEntry(records.Column051, HandleColumn051));
        // If one of these lines were deleted, that column's id would simply be missing from the
        // result. A later read through the indexer would throw KeyNotFoundException, while
        // TryGetValue would return false.
        fields.Add(records.Column052.GetId(), new TableEntry(records.Column052, HandleColumn052));
        fields.Add(records.Column053.GetId(), new TableEntry(records.Column053, HandleColumn053));
        fields.Add(records.Column054.GetId(), new TableEntry(records.Column054, HandleColumn054));
        fields.Add(records.Column055.GetId(), new TableEntry(records.Column055, HandleColumn055));
        fields.Add(records.Column056.GetId(), new TableEntry(records.Column056, HandleColumn056));
        fields.Add(records.Column057.GetId(), new TableEntry(records.Column057, HandleColumn057));
        fields.Add(records.Column058.GetId(), new TableEntry(records.Column058, HandleColumn058));
        fields.Add(records.Column059.GetId(), new TableEntry(records.Column059, HandleColumn059));
        fields.Add(records.Column060.GetId(), new TableEntry(records.Column060, HandleColumn060));
        fields.Add(records.Column061.GetId(), new TableEntry(records.Column061, HandleColumn061));
        fields.Add(records.Column062.GetId(), new TableEntry(records.Column062, HandleColumn062));
        fields.Add(records.Column063.GetId(), new TableEntry(records.Column063, HandleColumn063));
        fields.Add(records.Column064.GetId(), new TableEntry(records.Column064, HandleColumn064));
        fields.Add(records.Column065.GetId(), new TableEntry(records.Column065, HandleColumn065));
        fields.Add(records.Column066.GetId(), new TableEntry(records.Column066, HandleColumn066));
        // Nothing here checks that Column075's id has any relation to the number 75. Two columns
        // with unrelated names can still collide if their GetId values are equal, and that is
        // caught only when Add throws.
        fields.Add(records.Column067.GetId(), new TableEntry(records.Column067, HandleColumn067));
        fields.Add(records.Column068.GetId(), new TableEntry(records.Column068, HandleColumn068));
        fields.Add(records.Column069.GetId(), new TableEntry(records.Column069, HandleColumn069));
        fields.Add(records.Column070.GetId(), new TableEntry(records.Column070, HandleColumn070));
        fields.Add(records.Column071.GetId(), new TableEntry(records.Column071, HandleColumn071));
        fields.Add(records.Column072.GetId(), new TableEntry(records.Column072, HandleColumn072));
        fields.Add(records.Column073.GetId(), new TableEntry(records.Column073, HandleColumn073));
        fields.Add(records.Column074.GetId(), new TableEntry(records.Column074, HandleColumn074));
        fields.Add(records.Column075.GetId(), new TableEntry(records.Column075, HandleColumn075));
        fields.Add(records.Column076.GetId(), new TableEntry(records.Column076, HandleColumn076));
        fields.Add(records.Column077.GetId(), new TableEntry(records.Column077, HandleColumn077));
        fields.Add(records.Column078.GetId(), new TableEntry(records.Column078, HandleColumn078));
        fields.Add(records.Column079.GetId(), new TableEntry(records.Column079, HandleColumn079));
        fields.Add(records.Column080.GetId(), new TableEntry(records.Column080, HandleColumn080));
        fields.Add(records.Column081.GetId(), new TableEntry(records.Column081, HandleColumn081));
        // The entry stores the column object reached through records, not a value read from it.
        // Whatever TableEntry keeps is decided by its constructor, which receives exactly this
        // property result.
        fields.Add(records.Column082.GetId(), new TableEntry(records.Column082, HandleColumn082));
        fields.Add(records.Column083.GetId(), new TableEntry(records.Column083, HandleColumn083));
        fields.Add(records.Column084.GetId(), new TableEntry(records.Column084, HandleColumn084));
        fields.Add(records.Column085.GetId(), new TableEntry(records.Column085, HandleColumn085));
        fields.Add(records.Column086.GetId(), new TableEntry(records.Column086, HandleColumn086));
        fields.Add(records.Column087.GetId(), new TableEntry(records.Column087, HandleColumn087));
        fields.Add(records.Column088.GetId(), new TableEntry(records.Column088, HandleColumn088));
        fields.Add(records.Column089.GetId(), new TableEntry(records.Column089, HandleColumn089));
        fields.Add(records.Column090.GetId(), new TableEntry(records.Column090, HandleColumn090));
        fields.Add(records.Column091.GetId(), new TableEntry(records.Column091, HandleColumn091));
        fields.Add(records.Column092.GetId(), new TableEntry(records.Column092, HandleColumn092));
        fields.Add(records.Column093.GetId(), new TableEntry(records.Column093, HandleColumn093));
        fields.Add(records.Column094.GetId(), new TableEntry(records.Column094, HandleColumn094));
        fields.Add(records.Column095.GetId(), new TableEntry(records.Column095, HandleColumn095));
        fields.Add(records.Column096.GetId(), new TableEntry(records.Column096, HandleColumn096));
        // Exceptions from the handler methods cannot occur during this build. HandleColumn105 is
        // only converted to a delegate here, not invoked, so its body first runs when code holding
        // the entry calls it.
        fields.Add(records.Column097.GetId(), new TableEntry(records.Column097, HandleColumn097));
        fields.Add(records.Column098.GetId(), new TableEntry(records.Column098, HandleColumn098));
        fields.Add(records.Column099.GetId(), new TableEntry(records.Column099, HandleColumn099));
        fields.Add(records.Column100.GetId(), new TableEntry(records.Column100, HandleColumn100));
        fields.Add(records.Column101.GetId(), new TableEntry(records.Column101, HandleColumn101));
        fields.Add(records.Column102.GetId(), new TableEntry(records.Column102, HandleColumn102));
        fields.Add(records.Column103.GetId(), new TableEntry(records.Column103, HandleColumn103));
        fields.Add(records.Column104.GetId(), new TableEntry(records.Column104, HandleColumn104));
        fields.Add(records.Column105.GetId(), new TableEntry(records.Column105, HandleColumn105));
        fields.Add(records.Column106.GetId(), new TableEntry(records.Column106, HandleColumn106));
        fields.Add(records.Column107.GetId(), new TableEntry(records.Column107, HandleColumn107));
        fields.Add(records.Column108.GetId(), new TableEntry(records.Column108, HandleColumn108));
        fields.Add(records.Column109.GetId(), new TableEntry(records.Column109, HandleColumn109));
        fields.Add(records.Column110.GetId(), new TableEntry(records.Column110, HandleColumn110));
        fields.Add(records.Column111.GetId(), new TableEntry(records.Column111, HandleColumn111));
        // Every Add either inserts exactly one entry or throws. So a table that is returned
        // successfully always has Count equal to the number of Add lines, which is 205 at present.
        fields.Add(records.Column112.GetId(), new TableEntry(records.Column112, HandleColumn112));
        fields.Add(records.Column113.GetId(), new TableEntry(records.Column113, HandleColumn113));
        fields.Add(records.Column114.GetId(), new TableEntry(records.Column114, HandleColumn114));
        fields.Add(records.Column115.GetId(), new TableEntry(records.Column115, HandleColumn115));
        fields.Add(records.Column116.GetId(), new TableEntry(records.Column116, HandleColumn116));
        fields.Add(records.Column117.GetId(), new TableEntry(records.Column117, HandleColumn117));
        fields.Add(records.Column118.GetId(), new TableEntry(records.Column118, HandleColumn118));
        fields.Add(records.Column119.GetId(), new TableEntry(records.Column119, HandleColumn119));
        fields.Add(records.Column120.GetId(), new TableEntry(records.Column120, HandleColumn120));
        fields.Add(records.Column121.GetId(), new TableEntry(records.Column121, HandleColumn121));
        fields.Add(records.Column122.GetId(), new TableEntry(records.Column122, HandleColumn122));
        fields.Add(records.Column123.GetId(), new TableEntry(records.Column123, HandleColumn123));
        fields.Add(records.Column124.GetId(), new TableEntry(records.Column124, HandleColumn124));
        fields.Add(records.Column125.GetId(), new TableEntry(records.Column125, HandleColumn125));
        fields.Add(records.Column126.GetId(), new TableEntry(records.Column126, HandleColumn126));
        // The properties are read one after another on the same records instance. If any property
        // getter has side effects, they run in this fixed order, Column001 through Column205.
        fields.Add(records.Column127.GetId(), new TableEntry(records.Column127, HandleColumn127));
        fields.Add(records.Column128.GetId(), new TableEntry(records.Column128, HandleColumn128));
        fields.Add(records.Column129.GetId(), new TableEntry(records.Column129, HandleColumn129));
        fields.Add(records.Column130.GetId(), new TableEntry(records.Column130, HandleColumn130));
        fields.Add(records.Column131.GetId(), new TableEntry(records.Column131, HandleColumn131));
        fields.Add(records.Column132.GetId(), new TableEntry(records.Column132, HandleColumn132));
        fields.Add(records.Column133.GetId(), new TableEntry(records.Column133, HandleColumn133));
        fields.Add(records.Column134.GetId(), new TableEntry(records.Column134, HandleColumn134));
        fields.Add(records.Column135.GetId(), new TableEntry(records.Column135, HandleColumn135));
        fields.Add(records.Column136.GetId(), new TableEntry(records.Column136, HandleColumn136));
        fields.Add(records.Column137.GetId(), new TableEntry(records.Column137, HandleColumn137));
        fields.Add(records.Column138.GetId(), new TableEntry(records.Column138, HandleColumn138));
        fields.Add(records.Column139.GetId(), new TableEntry(records.Column139, HandleColumn139));
        fields.Add(records.Column140.GetId(), new TableEntry(records.Column140, HandleColumn140));
        fields.Add(records.Column141.GetId(), new TableEntry(records.Column141, HandleColumn141));
        // The key's type is fixed as int by the dictionary declaration. If GetId returned a
        // different numeric type, this line would compile only if that type converts implicitly to
        // int.
        fields.Add(records.Column142.GetId(), new TableEntry(records.Column142, HandleColumn142));
        fields.Add(records.Column143.GetId(), new TableEntry(records.Column143, HandleColumn143));
        fields.Add(records.Column144.GetId(), new TableEntry(records.Column144, HandleColumn144));
        fields.Add(records.Column145.GetId(), new TableEntry(records.Column145, HandleColumn145));
        fields.Add(records.Column146.GetId(), new TableEntry(records.Column146, HandleColumn146));
        fields.Add(records.Column147.GetId(), new TableEntry(records.Column147, HandleColumn147));
        fields.Add(records.Column148.GetId(), new TableEntry(records.Column148, HandleColumn148));
        fields.Add(records.Column149.GetId(), new TableEntry(records.Column149, HandleColumn149));
        fields.Add(records.Column150.GetId(), new TableEntry(records.Column150, HandleColumn150));
        fields.Add(records.Column151.GetId(), new TableEntry(records.Column151, HandleColumn151));
        fields.Add(records.Column152.GetId(), new TableEntry(records.Column152, HandleColumn152));
        fields.Add(records.Column153.GetId(), new TableEntry(records.Column153, HandleColumn153));
        fields.Add(records.Column154.GetId(), new TableEntry(records.Column154, HandleColumn154));
        fields.Add(records.Column155.GetId(), new TableEntry(records.Column155, HandleColumn155));
        fields.Add(records.Column156.GetId(), new TableEntry(records.Column156, HandleColumn156));
        // The method holds no lock and touches no static field of its own. Separate calls
        // therefore build separate dictionaries and do not share entries, though they may share
        // the column objects from the same RecordSet.
        fields.Add(records.Column157.GetId(), new TableEntry(records.Column157, HandleColumn157));
        fields.Add(records.Column158.GetId(), new TableEntry(records.Column158, HandleColumn158));
        fields.Add(records.Column159.GetId(), new TableEntry(records.Column159, HandleColumn159));
        fields.Add(records.Column160.GetId(), new TableEntry(records.Column160, HandleColumn160));
        fields.Add(records.Column161.GetId(), new TableEntry(records.Column161, HandleColumn161));
        fields.Add(records.Column162.GetId(), new TableEntry(records.Column162, HandleColumn162));
        fields.Add(records.Column163.GetId(), new TableEntry(records.Column163, HandleColumn163));
        fields.Add(records.Column164.GetId(), new TableEntry(records.Column164, HandleColumn164));
        fields.Add(records.Column165.GetId(), new TableEntry(records.Column165, HandleColumn165));
        fields.Add(records.Column166.GetId(), new TableEntry(records.Column166, HandleColumn166));
        fields.Add(records.Column167.GetId(), new TableEntry(records.Column167, HandleColumn167));
        fields.Add(records.Column168.GetId(), new TableEntry(records.Column168, HandleColumn168));
        fields.Add(records.Column169.GetId(), new TableEntry(records.Column169, HandleColumn169));
        fields.Add(records.Column170.GetId(), new TableEntry(records.Column170, HandleColumn170));
        fields.Add(records.Column171.GetId(), new TableEntry(records.Column171, HandleColumn171));
        // To change which handler serves a column, edit only the second TableEntry argument on
        // that column's line. The key comes from the column alone, so the mapping from id to
        // column stays the same.
        fields.Add(records.Column172.GetId(), new TableEntry(records.Column172, HandleColumn172));
        fields.Add(records.Column173.GetId(), new TableEntry(records.Column173, HandleColumn173));
        fields.Add(records.Column174.GetId(), new TableEntry(records.Column174, HandleColumn174));
        fields.Add(records.Column175.GetId(), new TableEntry(records.Column175, HandleColumn175));
        fields.Add(records.Column176.GetId(), new TableEntry(records.Column176, HandleColumn176));
        fields.Add(records.Column177.GetId(), new TableEntry(records.Column177, HandleColumn177));
        fields.Add(records.Column178.GetId(), new TableEntry(records.Column178, HandleColumn178));
        fields.Add(records.Column179.GetId(), new TableEntry(records.Column179, HandleColumn179));
        fields.Add(records.Column180.GetId(), new TableEntry(records.Column180, HandleColumn180));
        fields.Add(records.Column181.GetId(), new TableEntry(records.Column181, HandleColumn181));
        fields.Add(records.Column182.GetId(), new TableEntry(records.Column182, HandleColumn182));
        fields.Add(records.Column183.GetId(), new TableEntry(records.Column183, HandleColumn183));
        fields.Add(records.Column184.GetId(), new TableEntry(records.Column184, HandleColumn184));
        fields.Add(records.Column185.GetId(), new TableEntry(records.Column185, HandleColumn185));
        fields.Add(records.Column186.GetId(), new TableEntry(records.Column186, HandleColumn186));
        // The entry pairs the column with its handler at build time. Swapping the RecordSet later
        // does not update an existing table; a new call with the new RecordSet is needed to get
        // entries that reference its columns.
        fields.Add(records.Column187.GetId(), new TableEntry(records.Column187, HandleColumn187));
        fields.Add(records.Column188.GetId(), new TableEntry(records.Column188, HandleColumn188));
        fields.Add(records.Column189.GetId(), new TableEntry(records.Column189, HandleColumn189));
        fields.Add(records.Column190.GetId(), new TableEntry(records.Column190, HandleColumn190));
        fields.Add(records.Column191.GetId(), new TableEntry(records.Column191, HandleColumn191));
        fields.Add(records.Column192.GetId(), new TableEntry(records.Column192, HandleColumn192));
        fields.Add(records.Column193.GetId(), new TableEntry(records.Column193, HandleColumn193));
        fields.Add(records.Column194.GetId(), new TableEntry(records.Column194, HandleColumn194));
        fields.Add(records.Column195.GetId(), new TableEntry(records.Column195, HandleColumn195));
        fields.Add(records.Column196.GetId(), new TableEntry(records.Column196, HandleColumn196));
        // Past this point there are 51 slots of capacity left before the initial 256 is exceeded.
        // A new column can be added without touching the constructor argument above, until the
        // total passes 256.
        fields.Add(records.Column197.GetId(), new TableEntry(records.Column197, HandleColumn197));
        fields.Add(records.Column198.GetId(), new TableEntry(records.Column198, HandleColumn198));
        fields.Add(records.Column199.GetId(), new TableEntry(records.Column199, HandleColumn199));
        fields.Add(records.Column200.GetId(), new TableEntry(records.Column200, HandleColumn200));
        fields.Add(records.Column201.GetId(), new TableEntry(records.Column201, HandleColumn201));
        fields.Add(records.Column202.GetId(), new TableEntry(records.Column202, HandleColumn202));
        fields.Add(records.Column203.GetId(), new TableEntry(records.Column203, HandleColumn203));
        fields.Add(records.Column204.GetId(), new TableEntry(records.Column204, HandleColumn204));
        // A new column belongs after this line and before the return. It needs a unique GetId
        // value, or the Add will throw and no table will be produced for any caller.
        fields.Add(records.Column205.GetId(), new TableEntry(records.Column205, HandleColumn205));
        // The caller receives the only reference to this dictionary and may change it freely.
        // Tables returned by other calls are separate objects and are not affected.
        return fields;
    }
}
