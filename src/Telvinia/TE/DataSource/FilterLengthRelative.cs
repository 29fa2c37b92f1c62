/*
 * A row filter that passes rows whose target text is longer than a given percentage of the source
 * text. Both texts are first put through StringOps.SubstituteXMLText for the row's content type.
 * The comparison is made either line by line, where one long line is enough, or on the whole text
 * with line breaks removed.
 */
using System;
using System.Data;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    public class FilterLengthRelative : IFilter
    {
        private string sourcecolumn;
        private string targetcolumn;
        private int lengthpercent;
        private bool comparebyline;

        public int Percent
        {
            get { return lengthpercent; }
            set { lengthpercent = value; }
        }

        public bool CompareByLine
        {
            get { return comparebyline; }
            set { comparebyline = value; }
        }

        public 
            FilterLengthRelative(string sourcecol, string targetcol, int percent, bool comparebyline)
        {
            this.sourcecolumn = sourcecol;
            this.targetcolumn = targetcol;
            lengthpercent = percent;
            this.comparebyline = comparebyline;
        }

        public override bool lineDelegate(DataRow row)
        {
            bool passed =  false;
            TEContentType contenttype = TEContentType.ParseContentType(row["contenttype"]);
            string sourcetext = StringOps.SubstituteXMLText(row[sourcecolumn].ToString(), true, true, contenttype);
            string targettext = StringOps.SubstituteXMLText(row[targetcolumn].ToString(), true, true, contenttype);
           
            if(comparebyline)
            {
                string[] sourceline = sourcetext.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                string[] targetline = targettext.Split(new string[] { "\r\n" }, StringSplitOptions.None);
         
                
                // Only target lines are walked. A target line beyond the last source line passes
                // the row if it is not empty, and extra source lines are ignored.
                for(int i = 0; i < targetline.Length; i++)
                {
                    if(i > sourceline.Length-1)
                    {
                        if(targetline[i].Length > 0)
                        {
                            passed = true;
                        }
                        continue;
                    }
                    int sourcex;
                    int targetx;
                    sourcex = sourceline[i].Length;
                    targetx = targetline[i].Length;
                    // The threshold uses integer division. For example, percent 120 and a
                    // 10-character source line give 1200/100 = 12, so 13 characters pass and 12 do
                    // not.
                    if(targetx > (lengthpercent * sourcex/100))
                    {
                        passed = true;
                    }
                }
                return passed;
		    }
            else
            {
                // "\r\n" pairs are removed first so that line breaks do not count toward either
                // length.
                int sourcex = sourcetext.Replace("\r\n", "").Length;
                int targetx = targettext.Replace("\r\n", "").Length;

                // The product is divided as integers before the cast to float. For example,
                // percent 110 and source length 7 give 770/100 = 7, so a target of 8 passes.
                return (targetx > (float)(lengthpercent * sourcex/100));
               
            }
        }
    }

   
}
