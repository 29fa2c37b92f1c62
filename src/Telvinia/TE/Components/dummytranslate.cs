/*
 * Generates filler text from a sample, letter by letter or word by word, with a length of
 * RunLength percent of each source string. Both models read the sample through an index that wraps
 * at MaxIndex. They carry the running overshoot in globalmuch, so later outputs shrink or grow to
 * keep the total near the target.
 */
using System;
using System.Linq;
using System.Text;
using Telvinia.Data;


namespace Telvinia.TE.Components
{
	public abstract class DummytranslateModelBase
	{
        protected int _sampleIndex;
		public int CyclicSampleIndex
		{
			get{return _sampleIndex;}
			// Wrapping makes increments restart at the sample's beginning.
			set{_sampleIndex = value % MaxIndex;}
		}
        protected int MaxIndex
        {
            get;
            set;
        }
        protected float globalmuch;
		public abstract string CreateText(string source);
		public bool ReplaceExisting {get;protected set;}
		public bool UseWordBounds {get;protected set;}
		public string SampleText {get;protected set;}
		public int RunLength {get;protected set;}
		public DummytranslateModelBase(string sample,int runlen,bool useWordBounds,bool replaceExist)
		{
			ReplaceExisting = replaceExist;
			UseWordBounds = useWordBounds;
			SampleText = sample;
			RunLength = runlen;
			MaxIndex = SampleText.Length;
		}
		
	}
	
	public class DummytranslateModelLetter : DummytranslateModelBase
	{
		public DummytranslateModelLetter(string sample,int runlen,bool useWordBounds,bool replaceExist) : 
			base(sample,runlen,useWordBounds,replaceExist)
		{
			
		}
		public override string CreateText(string source)
		{
			return CreateTextChar(source);
		}
		
		
		protected string CreateTextChar(string source)
		{
			StringBuilder result = new StringBuilder();
			float convertedLength = 1f * source.Length * RunLength/100.0f;
			result.Append(SampleText[CyclicSampleIndex++]);
			// Output is the first sample character followed by letters only, (int)(target - carry)
			// characters in total and at least one. For example, length 20 at RunLength 150 with
			// no carry gives 30.
			for (int i=1;i<(int)(convertedLength - globalmuch);i++)
			{
				while(!Char.IsLetter(SampleText[CyclicSampleIndex])) CyclicSampleIndex++;//omit non-Alpha
				result.Append(SampleText[CyclicSampleIndex++]);
			}
			// This is positive when output ran long, which shortens the next call's target.
			globalmuch+=result.Length-convertedLength;
			return result.ToString();
		}
	}
	
	
	public class DummytranslateModelWord : DummytranslateModelBase
	{
		protected string[] words;
		public override string CreateText(string source)
		{
			return CreateTextWord(source);
		}
		
		protected string CreateTextWord(string source)
		{
			StringBuilder result = new StringBuilder();
			float convertedLength = 1f * source.Length * RunLength/100.0f;
			result.Append(NextWord);
			// Whole words can overshoot by part of a word; a target of 30 ending at 34 leaves a
			// carry of 4.
			while(result.Length < (convertedLength - globalmuch))
				result.Append(" " + NextWord);
			globalmuch+=result.Length-convertedLength;
			return result.ToString();
		}
		public DummytranslateModelWord(string sample,int runlen,bool useWordBounds,bool replaceExist) :
			base(sample,runlen,useWordBounds,replaceExist)
		{
			splitText();
		}
		private string NextWord
		{
			get
			{
				String result =  words[CyclicSampleIndex];
				CyclicSampleIndex++;
				return result;
			}
		}
		
		private void splitText()
		{
			var ListResult = StringOps.SplitWordsForSpellcheck(SampleText);
			// This replaces the character count set by the base constructor, so the index wraps
			// over words.
			MaxIndex = ListResult.Count;
			words = ListResult.Select(p=>p.word).ToArray();
		}
	}
}
