/*
 * Attribute recording a name and an integer order, both required by its constructor and changeable
 * afterwards through the properties.
 */
using System;

namespace MelveVia.Migrate.Common;

public class CreateMultiColumnIndexAttribute : Attribute
{
    string name = string.Empty;
    int order;

    public CreateMultiColumnIndexAttribute(string name, int order)
    {
        this.name = name;
        this.order = order;
    }

    public string Name
    {
        get => name;
        set => name = value;
    }

    public int Order
    {
        get => order;
        set => order = value;
    }
}
