/*
 * Repeats the group's HTML once per row and replaces each column tag with that row's value, so the
 * group renders as table rows. FinalizeOutput works in two passes. The first finds the row count
 * and, for HTML-encoded columns, the cell markup to add or the span to widen. The second builds
 * each row in the shared field sValTmp through DeleteInsertValue and writes all rows with one
 * WriteHtml call. Produce, PrepareOutput and PostPrepareOutput do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Web;


using JaldaRex.Reporting.Interfaces;

using JaldaRex.Reporting.ReportingApp.Html.Commons;

namespace JaldaRex.Reporting.ReportingApp.Html.Tags 
{
  /// <summary>
  /// Summary description for HtmlGroupTable.	
  /// </summary>
  internal class HtmlGroupTable: ReportingApp.Html.BaseTags.HtmlGroup 
  {
    /// <summary>
    /// Working copy of the current row; FinalizeOutput resets it for each row and DeleteInsertValue
    /// edits it in place.
    /// </summary>
    private String sValTmp;
    #region Base Logic Methods

    /// <summary>
    /// Default Constructor
    /// </summary>
    public HtmlGroupTable() {
    }

    protected override void Produce() 
    {

    }
    
    protected override void PrepareOutput() 
    {
    }

    protected override void PostPrepareOutput() 
    {
    }


    /// <summary>
    /// Write de output with value of rows  in arraylist
    /// </summary>
    protected override void FinalizeOutput() 
    {
      String sVal;

      // find de count of column values
      int iCantColumnValues = 0;
      String sValues = "";
      for(int i = 0 ; i < Tags.Count  ; i++) 
      {
        if(Tags[i] is BaseTags.HtmlBaseColumn)
        {
          // The row count is the longest value list, e.g. columns holding 3 and 5 values give 5
          // rows.
          if(((BaseTags.HtmlBaseColumn)Tags[i]).slValuesForTable.Count > iCantColumnValues) 
            iCantColumnValues = ((BaseTags.HtmlBaseColumn)Tags[i]).slValuesForTable.Count;
          ((BaseTags.HtmlBaseColumn)Tags[i]).sStartText = "";
          ((BaseTags.HtmlBaseColumn)Tags[i]).sEndText = "";
          ((BaseTags.HtmlBaseColumn)Tags[i]).iStartLength = 0;
          ((BaseTags.HtmlBaseColumn)Tags[i]).iEndLength = 0;
  
          // Columns without HtmlEncode keep empty wrapper text and zero extra lengths, so only the
          // tag itself is replaced.
          if(((BaseTags.HtmlBaseColumn)Tags[i]).HtmlEncode)
          {
            // Walks backwards one character at a time from just before the tag, prepending to
            // sStartText.
            for(int k=((BaseTags.HtmlBaseColumn)Tags[i]).HtmlTagEntity.PositionRelative; k>0; k--) 
            {   
              ((BaseTags.HtmlBaseColumn)Tags[i]).sStartText = TextHtml.Substring(k-1,1) + ((BaseTags.HtmlBaseColumn)Tags[i]).sStartText;
              // Reaching another tag marker, a "</TD" or a "<TR" first means the tag is not inside
              // its own cell, so "<TD>" is added unless KeepSourceFormats is set.
              if( (((BaseTags.HtmlBaseColumn)Tags[i]).sStartText.IndexOf("%%") > -1 && ((BaseTags.HtmlBaseColumn)Tags[i]).sStartText.IndexOf(">") == -1) ||
                ((BaseTags.HtmlBaseColumn)Tags[i]).sStartText.ToUpper().IndexOf("</TD")>-1 ||
                ((BaseTags.HtmlBaseColumn)Tags[i]).sStartText.ToUpper().IndexOf("<TR")>-1)
              {
                if(((BaseTags.HtmlBaseColumn)Tags[i]).KeepSourceFormats)
                  ((BaseTags.HtmlBaseColumn)Tags[i]).sStartText = "";
                else
                  ((BaseTags.HtmlBaseColumn)Tags[i]).sStartText = "<TD>";
                break;
              }
              if(((BaseTags.HtmlBaseColumn)Tags[i]).sStartText.ToUpper().IndexOf("<TD")>-1) 
              {
                ((BaseTags.HtmlBaseColumn)Tags[i]).sStartText = "";
                // iStartLength widens the replaced span back to the "<TD": with PositionRelative
                // 10 and "<TD" starting at index 6 (k = 7), iStartLength = 10 - 7 + 1 = 4.
                if(((BaseTags.HtmlBaseColumn)Tags[i]).KeepSourceFormats)
                  ((BaseTags.HtmlBaseColumn)Tags[i]).iStartLength = ((BaseTags.HtmlBaseColumn)Tags[i]).HtmlTagEntity.PositionRelative - k + 1;
                break;
              }                                       
            }


            // Walks forward from the character right after the tag, appending to sEndText.
            for(int k = ((BaseTags.HtmlBaseColumn)Tags[i]).HtmlTagEntity.PositionRelative + ((BaseTags.HtmlBaseColumn)Tags[i]).HtmlTagEntity.PositionLength + 1 ; k <= TextHtml.Length; k++) 
            {
              ((BaseTags.HtmlBaseColumn)Tags[i]).sEndText += TextHtml.Substring(k-1,1);
              if( (((BaseTags.HtmlBaseColumn)Tags[i]).sEndText.IndexOf("%%") > -1) ||
                  (((BaseTags.HtmlBaseColumn)Tags[i]).sEndText.ToUpper().IndexOf("<TD")>-1) ||
                  (((BaseTags.HtmlBaseColumn)Tags[i]).sEndText.ToUpper().IndexOf("</TR")>-1) 
                )
              {
                if(((BaseTags.HtmlBaseColumn)Tags[i]).KeepSourceFormats)
                  ((BaseTags.HtmlBaseColumn)Tags[i]).sEndText = ""; 
                else
                  ((BaseTags.HtmlBaseColumn)Tags[i]).sEndText = "</TD>"; 
                break;
              }                                       
              if(((BaseTags.HtmlBaseColumn)Tags[i]).sEndText.ToUpper().IndexOf("</TD>")>-1) 
              {
                ((BaseTags.HtmlBaseColumn)Tags[i]).sEndText = "";
                // With PositionRelative 10, PositionLength 5 and "</TD>" at indices 15..19, k is
                // 20 and iEndLength = 20 - 15 = 5.
                if(((BaseTags.HtmlBaseColumn)Tags[i]).KeepSourceFormats)
                  ((BaseTags.HtmlBaseColumn)Tags[i]).iEndLength = k- (((BaseTags.HtmlBaseColumn)Tags[i]).HtmlTagEntity.PositionRelative + ((BaseTags.HtmlBaseColumn)Tags[i]).HtmlTagEntity.PositionLength);
                break;
              }                                       
            }
          }
        }
      }

      for (int i=0;i<iCantColumnValues;i++)
      {
        sValTmp = TextHtml;
        // Going from last to first, each replacement only shifts the text after it, so earlier
        // tags keep valid offsets as long as Tags follow their order in TextHtml.
        for (int j=Tags.Count-1;j>=0;j--)
        {
          if(Tags[j] is BaseTags.HtmlBaseColumn) 
          {
            // A column with fewer values than this row index gets an empty cell with
            // KeepSourceFormats, otherwise nothing.
            if (((BaseTags.HtmlBaseColumn)Tags[j]).slValuesForTable.Count > i )
              sVal = ((BaseTags.HtmlBaseColumn)Tags[j]).slValuesForTable[i]; 
            else
              if(((BaseTags.HtmlBaseColumn)Tags[j]).KeepSourceFormats)
                sVal = "<TD></TD>";
              else
                sVal = "";

            sVal = ((BaseTags.HtmlBaseColumn)Tags[j]).sStartText + sVal + ((BaseTags.HtmlBaseColumn)Tags[j]).sEndText;
            // iStart is 1-based because DeleteInsertValue subtracts 1; it moves back by
            // iStartLength to cover a kept "<TD".
            int iStart = ((BaseTags.HtmlBaseColumn)Tags[j]).HtmlTagEntity.PositionRelative + 1 - ((BaseTags.HtmlBaseColumn)Tags[j]).iStartLength;
            int iLen = ((BaseTags.HtmlBaseColumn)Tags[j]).HtmlTagEntity.PositionLength + ((BaseTags.HtmlBaseColumn)Tags[j]).iStartLength + ((BaseTags.HtmlBaseColumn)Tags[j]).iEndLength;
            DeleteInsertValue(sVal,iStart,iLen);
          }
        }
        sValues = sValues + sValTmp;
      }
      // With no column values this writes an empty string.
      WriteHtml(sValues);
    }
    #endregion

    /// <summary>
    /// Replaces iLen characters at 1-based iStart in sValTmp, which must already hold the row being
    /// built.
    /// </summary>
    private void DeleteInsertValue(String sValue, int iStart,int iLen)
    {
      sValTmp = sValTmp.Remove(iStart -1,iLen);
      sValTmp = sValTmp.Insert(iStart -1,sValue);
    }
  }
}
