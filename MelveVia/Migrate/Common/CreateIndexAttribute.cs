/*
 * Attribute holding an index flag; the parameterless constructor sets it to true, the other takes
 * it explicitly.
 */
using System;

namespace MelveVia.Migrate.Common;

public class CreateIndexAttribute : Attribute
{
    bool createIndex;

    public CreateIndexAttribute() => CreateIndex = true;

    public CreateIndexAttribute(bool createIndex) => CreateIndex = createIndex;

    public bool CreateIndex
    {
        get => createIndex;
        set => createIndex = value;
    }
}
