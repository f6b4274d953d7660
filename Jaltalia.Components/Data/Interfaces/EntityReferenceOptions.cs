/*
 * Describes a relationship between entities as bit flags arranged in groups. The low nibble holds
 * the reference kind. Further groups hold ownership and cascade bits, insert and update order
 * bits, and edit permissions in 0xF000. Above these sit a translation-table hint and a
 * tenant-neutral loading bit. The masks isolate each group and are hidden from editors. Named
 * composites at the end bundle these bits into relationship patterns; their attribute's second
 * argument is false, while the single options pass true.
 */
using System;
using System.ComponentModel;
using Jaltalia.Reflection;

namespace Jaltalia.Data.Interfaces
{
  [Flags]
  public enum EntityReferenceOptions
  {
    [EntityReferenceOption("Source ist einfach", true, HintText = "Wenn gesetzt, handelt es sich um eine Beziehung der Art '1:...', ansonsten 'n:...'")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    SourceIsSingle = 0x0001,
    [EntityReferenceOption("Referenz ist einfach", true, HintText = "Wenn gesetzt, handelt es sich um eine Beziehung der Art '...:0..1', ansonsten '...:0..n'")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    ReferenceIsSingle = 0x0002,
    [EntityReferenceOption("Referenz erforderlich", true, HintText = "Wenn gesetzt, handelt es sich um eine Beziehung der Art '...:1' oder '...:n', ansonsten der Art '...:0..1' oder '...:0..n'")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    ReferenceMustExist = 0x0004,
    /// <summary>
    /// Unlike the other single bits, this one has no EntityReferenceOption attribute; it still
    /// falls inside ReferenceKindMask, which is 0x1|0x2|0x4|0x8.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    CrossTableReference = 0x0008,
    [EditorBrowsable(EditorBrowsableState.Never)]
    ReferenceKindMask = 0x000f,

    [EntityReferenceOption("Eigner der Referenz", true, HintText = "Wenn gesetzt, ist das referenzierende Objekt Eigner der referenzierten Objekte und kann nur gelöscht werden, wenn alle referenzierten Objekte gelöscht sind")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    SourceOwnsReference = 0x0010,
    [EntityReferenceOption("Kaskadiert löschen", true, HintText = "Wenn gesetzt, werden alle referenzierten Objekte mit dem referenzierenden Objekt gelöscht")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    CascadeDelete = 0x0020,
    [EntityReferenceOption("Kaskadiert nullen", true, HintText = "Wenn gesetzt, werden in allen referenzierten Objekten die Rückreferenz genullt")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    CascadeNull = 0x0040,

    /// <summary>
    /// 0x70 is SourceOwnsReference, CascadeDelete and CascadeNull together (0x10|0x20|0x40).
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)] OwnershipMask = 0x70,

    [EntityReferenceOption("Vor Referenz einfügen", true, HintText = "Wenn gesetzt, wird das referenzierende Objekt vor dem referenzierten Objekt in der Datenbank erzeugt (Insert), ansonsten danach. Das Löschen (Delete) erfolgt dann in umgekehrter Reihenfolge")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    InsertBeforeReference = 0x0100,
    [EntityReferenceOption("Vor Referenz aktualisieren", true, HintText = "Wenn gesetzt, wird das referenzierende Objekt vor dem referenzierten Objekt in der Datenbank aktualisiert (Update), ansonsten danach")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    UpdateBeforeReference = 0x0200,
    /// <summary>
    /// 0x0300 covers exactly the insert-order and update-order bits.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)] CrudOrderMask = 0x0300,

    [EntityReferenceOption("Referenz editierbar", true, HintText = "Wenn gesetzt, können die referenzierten Objekte bzw. deren Properties editiert werden")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    CanEditReferencedItems = 0x1000,
    [EntityReferenceOption("Einfügen erlaubt", true, HintText = "Wenn gesetzt, können Objekte zur Liste hinzugefügt werden")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    CanAddReferencedItem = 0x2000,
    [EntityReferenceOption("Anfügen erlaubt", true, HintText = "Wenn gesetzt, können neue Objekte erzeugt und zur Liste hinzugefügt werden")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    CanAddNewReferencedItem = 0x4000,
    [EntityReferenceOption("Entfernen erlaubt", true, HintText = "Wenn gesetzt, können Objekte von der Liste entfernt werden. Wenn außerdem das Flag 'Eigner der Referenz' gesetzt ist, werden sie dabei gelöscht")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    CanRemoveReferencedItem = 0x8000,
    /// <summary>
    /// 0xF000 equals all four edit bits, so a composite that includes this mask grants every edit
    /// permission.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    EditBehaviorMask = 0xF000,

    /// <summary>
    /// This bit and UseNeutralContext lie outside every mask, so no group mask picks them up.
    /// </summary>
    [EntityReferenceOption("Übersetzungstabelle (Hinweis)", true, HintText = "Wenn gesetzt, handelt es sich um eine Übersetzungstabelle")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    TranslationTableHint = 0x10000,

    [EntityReferenceOption("Tenant-neutralen Kontext verwenden", true, HintText = "Wenn gesetzt, wird die Referenz immer tenant-neutral geladen (potentieller Design-Fehler)")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    UseNeutralContext = 0x100000,

    /// <summary>
    /// 0x1|0x10|0x20|0x100|0xF000 gives 0xF131.
    /// </summary>
    [EntityReferenceOption("Master-Detail", false, HintText = "Master-Detail-Beziehung (1:0..n), editierbar, z.B. Beleg => Positionen")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    MasterDetail = SourceIsSingle | SourceOwnsReference | CascadeDelete | InsertBeforeReference | EditBehaviorMask,
    /// <summary>
    /// 0xF131 plus the hint bit 0x10000 gives 0x1F131.
    /// </summary>
    [EntityReferenceOption("Übersetzungstabelle", false, HintText = "Es handelt sich um eine aggregatinterne Übersetzungstabelle (editierbar)")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    TranslationTable = MasterDetail | TranslationTableHint,
    /// <summary>
    /// Written as a literal; 0x0006 equals ReferenceIsSingle|ReferenceMustExist.
    /// </summary>
    [EntityReferenceOption("Fremdschlüssel", false, HintText = "Fremdschlüssel (n:1), z.B. Beleg => Kunde, Kunde nicht editierbar")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    ForeignKey = 0x0006,
    /// <summary>
    /// 0x0006|0x1000 gives 0x1006.
    /// </summary>
    [EntityReferenceOption("Fremdschlüssel, RW", false, HintText = "Fremdschlüssel editierbar (n:1), z.B. Beleg => Kunde, Kunde ist editierbar")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    ForeignKeyRW = ForeignKey | CanEditReferencedItems,
    /// <summary>
    /// 0x1|0x100 gives 0x0101, with no edit or ownership bits.
    /// </summary>
    [EntityReferenceOption("Vater-Kind", false, HintText = "Vater-Kind-Beziehung (1:0..n), z.B. Kunde => Aufträge des Kunden")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    ParentChild = SourceIsSingle | InsertBeforeReference,
    /// <summary>
    /// 0xF131|0x2 gives 0xF133.
    /// </summary>
    [EntityReferenceOption("Optionale Erweiterung", false, HintText = "Optionale Erweiterungs-Tabelle (1:0..1), editierbar, z.B. Nutzer => optionales Foto")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    OptionalExtensionTable = MasterDetail | ReferenceIsSingle,
    /// <summary>
    /// The parentheses apply the removal to the whole value: 0xF137 &amp; ~0x8000 gives 0x7137, so
    /// items can't be removed.
    /// </summary>
    [EntityReferenceOption("Pflicht-Erweiterung", false, HintText = "Pflicht-Erweiterungs-Tabelle (1:1), editierbar, z.B. Partner => Kundenzusatzdaten")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    MandatoryExtensionTable = (MasterDetail | ReferenceIsSingle | ReferenceMustExist) & ~CanRemoveReferencedItem,
    /// <summary>
    /// Without parentheses, &amp; binds before |, so only the edit mask loses
    /// CanAddNewReferencedItem: 0x1|0x2|0x4|0x10|0xB000 gives 0xB017.
    /// </summary>
    [EntityReferenceOption("1:1 aggregatintern", false, HintText = "Einfach-Referenz (1:1) auf Detail-Entity in eigenem Aggregat, z.B. Kunde => Rechnungsadresse")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    IntraAggregateReference = SourceIsSingle | ReferenceIsSingle | ReferenceMustExist | SourceOwnsReference | EditBehaviorMask & ~CanAddNewReferencedItem,
    /// <summary>
    /// 0x1|0x2|0x4|0x1000 gives 0x1007.
    /// </summary>
    [EntityReferenceOption("1:1 Verweis auf Core", false, HintText = "Einfach-Referenz (1:1) auf Core-Entity (editierbar), z.B. ServiceKunde => Kunde")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    CoreEntityReference = SourceIsSingle | ReferenceIsSingle | ReferenceMustExist | CanEditReferencedItems,
    /// <summary>
    /// 0x1|0x2|0x4|0x10|0x20 gives 0x0037, with no edit permissions.
    /// </summary>
    [EntityReferenceOption("1:1 Verweis auf Legacy", false, HintText = "Einfach-Referenz (1:1) auf aggregat-interne Legacy-Entity (Altsystem)")]
    [EditorBrowsable(EditorBrowsableState.Always)]
    LegacyEntityReference = SourceIsSingle | ReferenceIsSingle | ReferenceMustExist | SourceOwnsReference | CascadeDelete,
  }
}
