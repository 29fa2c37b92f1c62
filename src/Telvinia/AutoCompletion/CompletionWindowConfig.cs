using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Telvinia.AutoCompletion
{
    public class CompletionWindowConfig
    {
        //:behavioral properties

        //:behavioral properties; following items *always* set due to some events
        // of the form that's beneath the listbox
        
        /// suppress completionWindow when inputString is empty and we are not in WS
        public bool suppOnEmptyString = true;
        /// suppress cW on listboxlose focus //but not on parentclosed
        public bool suppOnFocus = true;
        // the lb w/criteria can never show anything useful? (CaretPosChanged(OnEnter)) (not if confIcon due to 
        public bool suppOnNoSearch = true;

        public bool suppOnActivate;
        public bool updatePositionWhenHidden;
        /// suppress unwanted
        public readonly SF SuppressionEnabled = ~SF.CaretClippedByForm;
        
        /// remove object-list entries that do not match input (without regex!)
        /// useful for icons!
        public bool showOnlyMatchingResults;

        /// unsuppress when new text inserted at end of Input that does not fit
        /// **considered unpractical**
        public bool owUnfitText;
        public bool suppressOnCNP = true;
        public bool updateLBWhenSuppressed = true;
        public Dictionary<SF, SF> Unsuppression = new Dictionary<SF, SF>(10)
           { {SF.Focus, SF.Focus}
            ,{SF.Activate, SF.Activate}
            ,{SF.Iconif, SF.Iconif}
            ,{SF.CaretClippedByForm, SF.CaretClippedByForm}
            ,{SF.CaretClippedByDesktop, SF.CaretClippedByDesktop}
            ,{SF.EmptyString, SF.EmptyString}
            ,{SF.EmptyListBox, SF.EmptyListBox}
            
              // either the character renders the window inv sel or nothing changes
              // 1. item will be removed -> if result has less items, hide; else: change item (bc. scrolling)
              // 2. result changed from invalid to valid -> iw with new search
            ,{SF.CharEnter, SF.weakSupp }
            ,{SF.WSEntered, SF.weakSupp }
            ,{SF.CaretPosChanged, 0 }
            /// CNP Only if setting on enter and input string changed!; if suppressOnEnter && Entered || distFromArgBegin != distToInput
            ,{SF.TextChanged, 0 }
            ,{SF.altRHit, SF.All}
            };
        /// delete overlapping part of input string with first hotspot
        /// : i.e. if char behind end marker is equal to first insert marker
        /// : remove it and set endmarker 1 back
        public bool deleteOverlap;

        /// ignore hotspot-clicked events
        public bool ignoreActivation;

        public enum KeyEventHooked
        {
            KeyDown, Char
        }

        /// on which event to update
        public KeyEventHooked keyEventHooked;



        // appearance
        // put into size
        public readonly int MaxdisplayedIcons = 12;
        public readonly int ScrollBarWidth = SystemInformation.VerticalScrollBarWidth;
        public readonly int ItemHeight = 13;
        public readonly int margin = 4;
        public readonly Size DefaultIconSize = new Size(13,13);
        public readonly Size ItemSize = new Size(200,13);
        public readonly Size MaxSize = new Size(200, 13 * 12);
        public Color BackgroundColor = SystemColors.ButtonFace;
        public Color HighLightColor1 = SystemColors.ButtonShadow;
        /// uses HighLightColor1 for background highlighting
        public bool useHighlightColor = true;
        /// minFontSize as measured in parent's control font 
        public int minFontSize = 8;
        /// maxFontSize as measured in parent's control font
        public int maxFontSize = 16;

        /// LB gets set to same index as before it had been hidden
        /// -> after showing LBIndex is evaluated LBTexts.Count many search operations in average worst case O(lbtext.Count * )
        /// --> 24 lb items on 1Mhz -> 2-3ms --> makes autocompletion super responsive!
        /// however: index searching should be O(1) when last item index recriterion'ed mathces last search string too (recriterion doesnt change index)
        public bool rememberLastMatch = true;

        // following Property:: Doesn't allow words to complete over contextual sibling tokens
        // :for text 
        // >xtext_a| |lbutton2()< apply on "lbutton2" while typing e.g. full word "xtext_a", lb will only show: 'lbutton2'
        // otherwise      'Action<xtext_acolumn,xtext_area,xtext_assignedByRow> xtext_acolumn' will be shown, where is also a                                                                  complete word
        [System.ComponentModel.DefaultValue(true)]
        public bool LBignoresTextRightFromCursor = true;
    }
}
