/*
 * Checks that a list has at least one element, rejecting a null list outright.
 */
using System;
using System.Collections.Generic;

internal static class ListExtensions
{
    internal static bool IsNotEmpty<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }
        return !(list.Count == 0);
    }
}
