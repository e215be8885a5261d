/*
 * Holds the editable MEDIA child lines of a NEWS object. New lines get the next two-digit line
 * number, with the parent's line number as ParentId. Loading reads every remaining row from the
 * shared reader. Saving first deletes removed lines, then inserts new lines and updates the rest
 * on the caller's connection, stamping each with the parent's DTB and LineNo.
 */
using System;
using System.Data;
using System.Linq;
using Csla;
using Csla.Data;
using Csla.Serialization;
using JALRATO.CORE;
using static JALRATO.Ctx;
using Csla.Rules;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.CRM
{
  [Serializable]
  public class MEDIAs : BusinessListBase<MEDIAs, MEDIA>
  {
    #region Factory Methods
    [Create]
    [RunLocal]
    private void Create()
    {}

    protected override MEDIA AddNewCore()
    {
      //if parent is NEWS, Add LineNo
      var loParent = this.Parent as NEWS;
      if (loParent != null)
      {
        // A NEWS parent supplies its LineNo for the new child.
        var lvItem = MEDIA.NewChildMEDIA(loParent.LineNo);
        this.AddNewLine(lvItem);
        // Rules are checked after AddNewLine, so they see the LineNo and ParentId it assigned.
        lvItem.CheckRules();
        return lvItem;
      }
      return base.AddNewCore();
    }

    internal void AddNewLine(MEDIA _line)
    {
      if (_line == null) return;
      int liAutoLineNo = 1;
      if (this.Count > 0)
      {
        // The next number is the highest existing LineNo as an integer plus one; for example "01"
        // and "03" give 4, formatted "04", and an empty list gives "01". Numbers above 99 print
        // with three digits.
        liAutoLineNo = (from line in this select line.LineNo.ToInteger()).ToList().Max() + 1;
      }
      _line.LineNo = string.Format("{0:00}", liAutoLineNo); ;
      var loParent = this.Parent as NEWS;
      if (loParent != null)
      {
        _line.ParentId = loParent.LineNo;
      }
      this.Add(_line);
    }

    internal static MEDIAs NewChildMEDIAs(NEWS parent)
    {
      var loNewObj = DataPortal.Create<MEDIAs>();
      loNewObj.MarkAsChild();
      return loNewObj;
    }

    internal static MEDIAs GetChildMEDIAs(SafeDataReader dr, NEWS parent)
    {
      var loChildMEDIAs = DataPortal.CreateChild<MEDIAs>();
      // FetchObject reads until the reader is exhausted, so the caller's reader must be positioned
      // at this list's rows.
      loChildMEDIAs.FetchObject(dr);
      loChildMEDIAs.MarkAsChild();
      return loChildMEDIAs;
    }

    private void FetchObject(SafeDataReader dr)
    {
      this.RaiseListChangedEvents = false;
      Boolean isFirstRecord = true;
      while (dr.Read())
      {
        var lvItem = MEDIA.GetChildMEDIA(dr, isFirstRecord);
        this.Add(lvItem);
      }
      this.RaiseListChangedEvents = true;
    }
    #endregion

    #region Other Methods
    internal void Update(IDbConnection cn, NEWS parent)
    {
      this.RaiseListChangedEvents = false;
      // Delete removed child objects
      foreach (var lvItem in this.DeletedList)
      {
        // The current parent is stamped before the delete, so the row is addressed by the parent's
        // current LineNo.
        lvItem.ParentId = parent.LineNo; //add this Update new Parent Id
        lvItem.DeleteSelf(cn);
      }
      // Cleared so the same deletions are not repeated on the next save.
      this.DeletedList.Clear();

      // Save only dirty items
      foreach (var lvItem in this)
      {
        // DTB and ParentId are copied from the parent on each save, so children follow any change
        // to the parent's values.
        lvItem.DTB = parent.DTB;
        lvItem.ParentId = parent.LineNo; //add this line Update new LineNo
        if (lvItem.IsNew)
        {
          lvItem.Insert(cn);
        }
        else
        {
          lvItem.Update(cn);
        }
      }
      this.RaiseListChangedEvents = true;
    }
    #endregion
  }
}
