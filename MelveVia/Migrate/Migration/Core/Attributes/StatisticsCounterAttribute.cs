/*
 * Marks a property as a statistics counter in one of two forms: a size-counter flag, or a counter
 * type paired with a result. Each constructor sets only its own fields, so the others keep their
 * defaults: false for IsSizeCounter, and each enum's default value for type and result. The values
 * cannot change after construction.
 */
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Core.Attributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public class StatisticsCounterAttribute : Attribute
{
    private bool _isSizeCounter;
    private StatisticsCounterType _counterType;
    private StatisticsCounterResult _counterResult;

    public StatisticsCounterAttribute(bool sizeCounter)
    {
        SetIsSizeCounter(sizeCounter);
    }

    public StatisticsCounterAttribute(StatisticsCounterType counterType, StatisticsCounterResult counterResult)
    {
        SetCounterType(counterType);
        SetCounterResult(counterResult);
    }

    public bool IsSizeCounter => _isSizeCounter;

    private void SetIsSizeCounter(bool value)
    {
        _isSizeCounter = value;
    }

    public StatisticsCounterType CounterType => _counterType;

    private void SetCounterType(StatisticsCounterType value)
    {
        _counterType = value;
    }


    public StatisticsCounterResult CounterResult => _counterResult;

    private void SetCounterResult(StatisticsCounterResult value)
    {
        _counterResult = value;
    }
}
