/*
 * Holds the parameters of a vault export search as plain settable properties with no validation,
 * and renders them as a one-line key='value' list for display or logging.
 */
using System;
using System.Text;

namespace MelveVia.Migrate.Migration.Core
{
  public class VaultExportSearchQuery
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="VaultExportSearchQuery"/> class.
    /// </summary>
    public VaultExportSearchQuery()
    {
    }

    #endregion

    #region Public Properties

    private string id;
    public string Id
    {
      get
      {
        return this.id;
      }
      set
      {
        id = value;
      }
    }

    private DateTime startDate;
    public DateTime StartDate
    {
      get
      {
        return this.startDate;
      }
      set
      {
        startDate = value;                
      }
    }

    /// <summary>
    /// Null by default; ToString then prints it as empty quotes.
    /// </summary>
    private DateTime? endDate = null;
    public DateTime? EndDate
    {
      get
      {
        return this.endDate;
      }
      set
      {
        endDate = value;
      }
    }

    private string timeZone;
    public string TimeZone
    {
      get
      {
        return this.timeZone;
      }
      set
      {
        timeZone = value;
      }
    }

    private string searchTerm;
    public string SearchTerm
    {
      get
      {
        return this.searchTerm;
      }
      set
      {
        searchTerm = value;
      }
    }

    private string account;
    public string Account
    {
      get
      {
        return this.account;
      }
      set
      {
        account = value;
      }
    }

    private string corpus;
    public string Corpus
    {
      get
      {
        return this.corpus;
      }
      set
      {
        corpus = value;
      }
    }
    private string searchMethod;
    public string SearchMethod
    {
      get
      {
        return searchMethod;
      }
      set
      {
        searchMethod = value;
      }
    }

    private string dataScope;
    public string DataScope
    {
      get
      {
        return dataScope;
      }
      set
      {
        dataScope = value;
      }
    }

    private DateTime dateCreated;
    public DateTime DateCreated
    {
        get
        {
            return dateCreated;
        }
        set
        {
            dateCreated = value;
        }
    }

    #endregion

    #region Overriden Methods

    /// <summary>
    /// Emits Id, Account, StartDate, EndDate, TimeZone, SearchTerm, Corpus, SearchMethod and
    /// DataScope in that order, each followed by a comma, including the last one. DateCreated is
    /// not included. Null values format as empty text, and dates use the current culture's default
    /// format. Example: Id "q1" with every other field unset gives
    /// Id='q1',Account='',StartDate='&lt;DateTime.MinValue&gt;',EndDate='',... and so on.
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      sb.AppendFormat("{0}='{1}',","Id", this.Id);
      sb.AppendFormat("{0}='{1}',","Account", this.Account);
      sb.AppendFormat("{0}='{1}',","StartDate", this.StartDate);
      sb.AppendFormat("{0}='{1}',","EndDate", this.EndDate);
      sb.AppendFormat("{0}='{1}',","TimeZone", this.TimeZone);
      sb.AppendFormat("{0}='{1}',","SearchTerm", this.SearchTerm);
      sb.AppendFormat("{0}='{1}',","Corpus", this.Corpus);
      sb.AppendFormat("{0}='{1}',", "SearchMethod", this.SearchMethod);
      sb.AppendFormat("{0}='{1}',", "DataScope", this.DataScope);
      return sb.ToString();
    }

    #endregion    
  }  
}
