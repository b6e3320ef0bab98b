using System.Globalization;
using System.Threading;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;

/// <summary>
/// Holds a single date as raw ticks in a long so it can be updated lock-free by several threads.
/// </summary>
public class DateTimeStat
{
    /// <summary>
    /// Zero ticks means no date recorded yet; Value reports null for it.
    /// </summary>
    private long _dateTimeStat = 0x0;

    public DateTime? Value
    {
        get
        {
            var ticks = Interlocked.Read(ref _dateTimeStat);

            // Ticks at or below MinValue, or at or above MaxValue, read as null, so a real
            // MinValue or MaxValue date is never reported.
            if(ticks <= DateTime.MinValue.Ticks || ticks >= DateTime.MaxValue.Ticks)
                return null;
            
            return DateTime.FromBinary(_dateTimeStat);
        }
    }


    /// <summary>
    /// Keeps the earliest date seen. A stored value of zero or less counts as empty and is always
    /// replaced.
    /// </summary>
    public void ReplaceIfEarlier(DateTime date)
    {
        // Only the ticks are stored, so the candidate's DateTimeKind is dropped.
        var candidateValueTicks = date.Ticks;
  
        // 0 or less is defined as DateTime.MinValue ticks, disregarding DateTime.MinValue.Kind.
        // This is a potential issue if Mail falls on this range the longStat would never get updated via this method.
        
        // Read current.
        var currentValueTicks = Interlocked.Read(ref _dateTimeStat);
        
        // Update if and only if candidate date is earlier.
        // We read our candidate date first to avoid any possible reference issues.
        while((currentValueTicks <= 0 || currentValueTicks > candidateValueTicks) // Either way update if lesser.   
              && Interlocked.CompareExchange(ref _dateTimeStat, candidateValueTicks, currentValueTicks) != currentValueTicks) // Retry if another thread changed the value.
          currentValueTicks = Interlocked.Read(ref _dateTimeStat); // Update the current value so we can match on the next while loop iteration.
    }


    /// <summary>
    /// Keeps the latest date seen. Because the empty value is zero, the first positive candidate
    /// always wins.
    /// </summary>
    public void ReplaceIfLater(DateTime date)
    {
        // Kind is dropped here as in ReplaceIfEarlier.
        var candidateValueTicks = date.Ticks;
        
        // Read current.
        var currentValueTicks = Interlocked.Read(ref _dateTimeStat);
        
        // Update if and only if candidate date is later.
        // We read our candidate date first to avoid any possible reference issues. 
        while(currentValueTicks < candidateValueTicks                                              // Update if lesser. 
              && Interlocked.CompareExchange(ref _dateTimeStat, candidateValueTicks, currentValueTicks) != currentValueTicks) // Retry if another thread changed the value.
          currentValueTicks = Interlocked.Read(ref _dateTimeStat);                                 // Update the current value so we can match on the next while loop iteration.
    }
    
    
    /// <summary>
    /// A null value prints as an empty string here and in every overload below, rather than
    /// throwing.
    /// </summary>
    public override string ToString()
    {
        return Value == null ? string.Empty : Value.Value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// This overload and the ones below without a provider use the current culture, unlike the
    /// parameterless ToString, which uses the invariant culture.
    /// </summary>
    public string ToString(string format)
    {
        return Value == null ? string.Empty : Value.Value.ToString(format);
    }
    
    
    public string ToString(IFormatProvider provider)
    {
        return Value == null ? string.Empty : Value.Value.ToString(provider);
    }
    
    
    public string ToString(string format, IFormatProvider provider)
    {
        return Value == null ? string.Empty : Value.Value.ToString(format, provider);
    }
    
    
    /// <summary>
    /// The long and short forms follow the current culture's date and time patterns.
    /// </summary>
    public string ToLongDateString()
    {
        return Value == null ? string.Empty : Value.Value.ToLongDateString();
    }

    public string ToLongTimeString()
    {
        return Value == null ? string.Empty : Value.Value.ToLongTimeString();
    }

    public string ToShortDateString()
    {
        return Value == null ? string.Empty : Value.Value.ToShortDateString();
    }

    
    public string ToShortTimeString()
    {
        return Value == null ? string.Empty : Value.Value.ToShortTimeString();
    }
}
