/*
 * Attribute carrying one boolean flag that must be given when applied and can be changed
 * afterwards.
 */
using System;

namespace MelveVia.Migrate.Common;

public class ConstraintAttribute : Attribute
{
    bool constraint;

    public ConstraintAttribute(bool constraint) => Constraint = constraint;

    public bool Constraint
    {
        get => constraint;
        set => constraint = value;
    }
}
