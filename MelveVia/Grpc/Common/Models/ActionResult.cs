/*
 * Serializable result wrappers that carry a Status; the generic form also carries a Value.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models;

[Serializable]
public class ActionResult
{
    public ActionResult()
    {

    }

    public Status Status { get; set; }
}

[Serializable]
public class ActionResult<T>
{
    public ActionResult()
    {

    }

    public Status Status { get; set; }

    public T Value { get; set; }

    /// <summary>
    /// Returns false, rather than throwing, when Status is null.
    /// </summary>
    public bool Success => this.Status != null && this.Status.Success;
}
