/*
 * Lays out and draws a printable summary of recorded channels, grouped under four fixed sections:
 * Respiratory, Electrodermal, Cardiovascular and Other. AddChannel sorts each channel into a
 * section by its descriptor type and returns a ChannelItem. Callers can attach extra text lines to
 * that item through AddLineItem. GetRequiredSize measures the whole block and forces every
 * channel's label column to the widest label, so the descriptions line up. TakeSnapshot then draws
 * the title, a rule, and each section title with its channels or a placeholder. Both levels cache
 * their measured size, and any added channel, added line item or label-width change clears the
 * owner's cache.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;
using System.Windows.Documents;
using System.Windows.Media;

using CPSCore;
using CPSProUI.i18n;
using NLog;
using WpfChart;
using CPSCore.CPS;
using System.ComponentModel;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Presents reporting on the channel subject data provided to a SubjectDataObject.
    /// </summary>
    public class ChannelsInfoSnapshotElement : ISnapshotElement
    {
        /// <summary>
        /// Represents a channel's name and descriptive information.
        /// </summary>
        public class ChannelItem : ISnapshotElement
        {
            private string _label;
            private string _description;
            private FormattedText _labelText;
            private FormattedText _descriptionText;
            private FormattedText _spacerText;
            /// <summary>
            /// Growable buffer of detail lines for this channel; only the first _lineItemsCount
            /// entries are in use, and the array doubles in size when it is full.
            /// </summary>
            private FormattedText[] _lineItems;
            private int _lineItemsCount;
            /// <summary>
            /// Owning element; this item calls its NotifyRequiredSizeChanged whenever its own size
            /// changes, so the owner re-measures.
            /// </summary>
            private ChannelsInfoSnapshotElement _owner;
            /// <summary>
            /// Width reserved for the label column; it only ever grows, both in the constructor and
            /// in the LabelWidth setter.
            /// </summary>
            private double _labelWidth;

            /// <summary>
            /// Size from the last measurement, valid only while _cachedSizeIsValid is true; the
            /// flag starts false, so a new item is always measured on first use.
            /// </summary>
            private Size _cachedSize;
            private bool _cachedSizeIsValid;

            internal ChannelItem(string label, string description, ChannelsInfoSnapshotElement owner)
            {
                this._lineItems = new FormattedText[8];
                this._lineItemsCount = 0;
                _label = label;
                _labelText = MakeText(label, 11);
                _labelText.SetFontWeight(FontWeights.Bold);
                // _labelWidth is still zero here, so this takes the label's own width, measured
                // after bolding, as the starting column width.
                _labelWidth = Math.Max(_labelText.Width, _labelWidth);
                // Dash drawn between label and description; its width is part of the horizontal
                // layout in both GetRequiredSize and TakeSnapshot.
                _spacerText = MakeText("-", 11);
                _description = description;
                _descriptionText = MakeText(description, 11);
                _owner = owner;
            }

            /// <summary>
            /// Width of the label area. All items in a column must have a matching width (use the largest one) to square off the columns.
            /// </summary>
            public double LabelWidth
            {
                get
                {
                    return _labelWidth;
                }
                set
                {
                    // Keeps the larger of the old and new width, so assigning a smaller value
                    // never narrows the column; the owner relies on this when it passes a running
                    // maximum across all channels.
                    _labelWidth = Math.Max(value, _labelWidth);
                    // Both this item's size and the owner's size depend on the label width, so
                    // both caches are cleared.
                    _cachedSizeIsValid = false;
                    _owner.NotifyRequiredSizeChanged();
                }
            }

            /// <summary>
            /// Gets the channel's label describing its identity (i.e. UPPER_RESP).
            /// </summary>
            public string Label
            {
                get
                {
                    return this._label;
                }
            }

            /// <summary>
            /// Gets the channel's descriptive information (i.e. x-axis pneumo, chest)
            /// </summary>
            public string Description
            {
                get
                {
                    return this._description;
                }
            }

            /// <summary>
            /// Adds an information item subordinate to this channel.
            /// </summary>
            /// <param name="title">An optional string to display prior to the name / value items.</param>
            /// <param name="name1">The label of the first value.</param>
            /// <param name="value1">The value of the first item.</param>
            /// <param name="name2">The optional label of the second value.</param>
            /// <param name="value2">The optional value of the second item.</param>
            public void AddLineItem(string title, string name1 = null, string value1 = null, string name2 = null, string value2 = null)
            {
                // Builds "[title ]name1 value1[, name2 value2]"; a pair is added only when both
                // its name and value are non-null, and the second pair only when the first is
                // present. Example: title "Gain", name1 "Min", value1 "5", name2 "Max", value2 "9"
                // gives "Gain Min 5, Max 9".
                string str = title ?? "";
                if (str.Length != 0)
                    str += " ";
                if (name1 != null && value1 != null)
                {
                    str = str + name1 + " " + value1;
                    if (name2 != null && value2 != null)
                        str = str + ", " + name2 + " " + value2;
                }
                FormattedText fn = MakeText(str, 11);
                // Starts at the space after the title, or at -1 with no title, so adding the name
                // length plus 2 lands on the first value's first character. For "Gain Min 5, Max
                // 9": 4 + 3 + 2 = 9, the index of "5"; without a title, -1 + 3 + 2 = 4 in "Min 5".
                int start = string.IsNullOrEmpty(title) ? -1 : title.Length;
                if (name1 != null && value1 != null)
                {
                    start += name1.Length + 2;
                    fn.SetFontWeight(FontWeights.Bold, start, value1.Length);
                    // Moves past the first value; in the example 9 + 1 = 10, the index of the
                    // comma.
                    start += value1.Length;
                    if (name2 != null && value2 != null)
                    {
                        // Skips ", ", the second name and its trailing space: 10 + 3 + 3 = 16, the
                        // index of "9" in the example.
                        start += name2.Length + 3;
                        fn.SetFontWeight(FontWeights.Bold, start, value2.Length);
                    }
                }
                // When the buffer is full, a new array of twice the size is made and the existing
                // lines are copied into it; the ninth line grows it from 8 to 16 slots.
                if (this._lineItemsCount == this._lineItems.Length)
                {
                    FormattedText[] dest = new FormattedText[this._lineItems.Length * 2];
                    this._lineItems.CopyTo((Array)dest, 0);
                    this._lineItems = dest;
                }
                this._lineItems[this._lineItemsCount++] = fn;
                // A new line changes this item's height and possibly its width, so both this cache
                // and the owner's cache are cleared.
                this._cachedSizeIsValid = false;
                this._owner.NotifyRequiredSizeChanged();
            }

            /// <summary>
            /// Returns the minimum area required to present this channel and its information.
            /// </summary>
            public Size GetRequiredSize()
            {
                // Height is the taller of label and description, plus 2 before the line items if
                // there are any, plus each line's height and 2 below it, plus 2 at the bottom.
                // Width is the widest of the description and each line item plus 10, then the
                // label column, the dash and two 5-unit gaps.
                if (!this._cachedSizeIsValid)
                {
                    double width = 0.0d;
                    double height = 0.0d;
                    width = _descriptionText.Width;
                    height = Math.Max(_labelText.Height, _descriptionText.Height);
                    height += this._lineItemsCount > 0 ? 2 : 0; //vertical spacer only if there are line items.
                    for (int index = 0; index < this._lineItemsCount; ++index)
                    {
                        height += (this._lineItems[index].Height + 2);
                        width = Math.Max(width, this._lineItems[index].Width + 10);
                    }
                    height += 2; //spacer at bottom of group

                    width += (this._labelWidth + 5 + _spacerText.Width + 5);
                    this._cachedSize = new Size(width, height);
                    this._cachedSizeIsValid = true;
                }
                return this._cachedSize;
            }

            /// <summary>
            /// Presents a snapshot of this item within the given bounds.
            /// </summary>
            public void TakeSnapshot(DrawingContext context, Rect bounds)
            {
                // Draws the header row from left to right (label, dash, description) at the same
                // offsets the size calculation assumes, then stacks the line items beneath, each
                // followed by 2 units. Only the top-left corner of bounds is read.
                double top = bounds.Top;
                Point point = new Point(bounds.Left, top);
                context.DrawText(_labelText, point);

                point = new Point(bounds.Left + this._labelWidth + 5, top);
                context.DrawText(_spacerText, point);
                point = new Point(bounds.Left + this._labelWidth + 5 + _spacerText.Width + 5, top);

                context.DrawText(_descriptionText, point);
                top += Math.Max(_labelText.Height, _descriptionText.Height) + 2;
                for (int index = 0; index < this._lineItemsCount; ++index)
                {
                    // Line items start 5 units left of the end of the label column, so their
                    // position depends on the label width last assigned.
                    point = new Point(bounds.Left + this._labelWidth-5, top);
                    context.DrawText(_lineItems[index], point);
                    top += this._lineItems[index].Height;
                    top += 2; //space below each row
                }

                top += 2; //padding at bottom of group
            }
        }

        /// <summary>
        /// Channels for each section. Every key must also exist in channelSectionTitles, because
        /// GetRequiredSize looks up a title for each section with the indexer.
        /// </summary>
        private Dictionary<string, List<ChannelItem>> channelSections = new Dictionary<string, List<ChannelItem>>();
        private Dictionary<string, FormattedText> channelSectionTitles = new Dictionary<string, FormattedText>();

        /// <summary>
        /// Instantiates a new instance of the ChannelsInfoSnapshotElement class.
        /// </summary>
        public ChannelsInfoSnapshotElement()
        {
            //add all sections
            this.channelSections.Add("Respiratory", new List<ChannelItem>());
            this.channelSections.Add("Electrodermal", new List<ChannelItem>());
            this.channelSections.Add("Cardiovascular", new List<ChannelItem>());
            this.channelSections.Add("Other", new List<ChannelItem>());

            //prepare the text items that will be used to display the information
            _title = MakeText(I18n.tr("cpsproi18n_chartprint__recorded_channels"), 14);
            _title.SetFontWeight(FontWeights.Bold);

            _noChannelsText = MakeText(I18n.tr("cpsproi18n_chartprint__no_channels"), 11);
            _noChannelsText.SetFontStyle(FontStyles.Italic);



            // Titles use the same keys as channelSections, so measuring and drawing can pair each
            // section with its heading.
            this.channelSectionTitles.Add("Respiratory", MakeText(I18n.tr("cpsproi18n_chartprint__respiratory_channels"), 12));
            this.channelSectionTitles.Add("Electrodermal", MakeText(I18n.tr("cpsproi18n_chartprint__electrodermal_channels"), 12));
            this.channelSectionTitles.Add("Cardiovascular", MakeText(I18n.tr("cpsproi18n_chartprint__cardiovascular_channels"), 12));
            this.channelSectionTitles.Add("Other", MakeText(I18n.tr("cpsproi18n_chartprint__other_channels"), 12));
        }

        /// <summary>
        /// Adds a new channel.
        /// </summary>
        /// <param name="label">The channel's label / name</param>
        /// <param name="signalDescriptor">The channel's specifics</param>
        public ChannelItem AddChannel(string label, SignalDescriptor signalDescriptor)
        {
            ChannelItem channel = null;

            // Cardiovascular descriptions put the method before the body area, while the other
            // types put the area first; Photoplethysmography replaces the method name with a fixed
            // term. Any type other than the three named ones goes to Other. Example: area A and
            // method M give "A M Sensor".
            if (signalDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular)
            {
                string type = signalDescriptor.Method.ToString() + " " + signalDescriptor.Area.ToString() + " Sensor";
                if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Photoplethysmography)
                    type = "Photo-Plethismograph" + " " + signalDescriptor.Area.ToString() + " Sensor";

                channel = new ChannelItem(label, type, this);
                this.channelSections["Cardiovascular"].Add(channel);
            }
            else if (signalDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal)
            {
                string type = signalDescriptor.Area.ToString() + " " + signalDescriptor.Method.ToString() + " Sensor";
                channel = new ChannelItem(label, type, this);
                this.channelSections["Electrodermal"].Add(channel);
            }
            else if (signalDescriptor.Type == SignalDescriptor.DescriptorType.Respiration)
            {
                string type = signalDescriptor.Area.ToString() + " " + signalDescriptor.Method.ToString() + " Sensor";
                channel = new ChannelItem(label, type, this);
                this.channelSections["Respiratory"].Add(channel);
            }
            else
            {
                string type = signalDescriptor.Area.ToString() + " " + signalDescriptor.Method.ToString() + " Sensor";
                channel = new ChannelItem(label, type, this);
                this.channelSections["Other"].Add(channel);
            }

            // Only the owner's cache needs clearing here, because the new item has never been
            // measured. The item is returned so the caller can add line items to it.
            this._cachedSizeIsValid = false;

            return channel;
        }

        /// <summary>
        /// Added around the content in GetRequiredSize and used to offset every drawn element;
        /// changing it does not clear the cached size, so set it before the first measurement.
        /// </summary>
        public Thickness Margin 
        {
            get;
            set;
        }

        /// <summary>
        /// Invalidates the cached size information.
        /// </summary>
        private void NotifyRequiredSizeChanged()
        {
            // Called by child items from their LabelWidth setter and from AddLineItem; the next
            // GetRequiredSize call then re-measures everything.
            this._cachedSizeIsValid = false;
        }

        private Size _cachedSize;
        private bool _cachedSizeIsValid;

        /// <summary>
        /// Calculates the minimum space requirements of this snapshot element.
        /// </summary>
        public Size GetRequiredSize()
        {
            if (!this._cachedSizeIsValid)
            {
                double width = 0.0d;
                double height = 0.0d;

                //add space for the section title, and separation
                height += _title.Height + 5;
                width = Math.Max(width, _title.Width);

                //this ensures all of the labels inside the channel have the same width
                //setup
                double labelWidth = 0.0d;
                // First pass: each channel is given the running maximum, and because the setter
                // keeps the larger value, labelWidth ends as the widest label of all channels. For
                // widths 40, 60, 50 the running value goes 40, 60, 60.
                foreach (string key in this.channelSections.Keys)
                {
                    List<ChannelItem> channels = this.channelSections[key];

                    for (int index = 0; index < channels.Count; ++index)
                    {
                        channels[index].LabelWidth = labelWidth;
                        labelWidth = channels[index].LabelWidth;
                    }

                }

                //calculation with proper boundaries
                foreach (string key in this.channelSections.Keys)
                {
                    List<ChannelItem> channels = this.channelSections[key];

                    if (channels.Count > 0)
                    {
                        for (int index = 0; index < channels.Count; ++index)
                        {
                            // Second pass gives every channel the final maximum, so a channel
                            // measured earlier (40 in the example) widens to 60 before it is
                            // measured.
                            channels[index].LabelWidth = labelWidth;
                            Size requiredSize = channels[index].GetRequiredSize();
                            height += requiredSize.Height;
                            // The extra 15 matches the indent at which TakeSnapshot draws
                            // channels.
                            width = Math.Max(width, requiredSize.Width + 15);
                        }
                    }
                    else
                    {
                        // An empty section reserves room for the italic placeholder line plus 5.
                        height += _noChannelsText.Height + 5;
                        width = Math.Max(width, _noChannelsText.Width);
                    }

                    //add space for the channel section's title.
                    height += this.channelSectionTitles[key].Height + 3 + 5;
                    width = Math.Max(width, this.channelSectionTitles[key].Width + 10);
                }
                this._cachedSize = new Size(width + Margin.Left + Margin.Right, height + Margin.Top + Margin.Bottom);
                // Set only after the loops, because each LabelWidth assignment above calls
                // NotifyRequiredSizeChanged and clears this flag again.
                this._cachedSizeIsValid = true;
            }
            return this._cachedSize;
        }

        /// <summary>
        /// Instructs this snapshot element to draws itself onto the provided context.
        /// </summary>
        public void TakeSnapshot(DrawingContext context, Rect bounds)
        {
            // top is an offset from the inner top edge (bounds.Top + Margin.Top). Label columns
            // line up only if GetRequiredSize has run, since that is the only place they are
            // unified.
            double top = 0;

            Pen pen = new Pen(Brushes.Black, 1);

            context.DrawText(_title, new Point(bounds.Left + Margin.Left, bounds.Top + Margin.Top + top));
            top += this._title.Height + 5;
            // Horizontal rule across the full inner width, between the left and right margins.
            context.DrawLine(pen, new Point(bounds.Left + Margin.Left, bounds.Top + Margin.Top + top), new Point(bounds.Right - Margin.Right, bounds.Top + Margin.Top + top));
            top += 5;

            // Sections are drawn in the dictionary's enumeration order, each as a title indented
            // by 10, then its channels indented by 15 (or the placeholder when it has none), then
            // 5 units of space.
            foreach (string key in this.channelSections.Keys)
            {
                List<ChannelItem> channels = this.channelSections[key];

                FormattedText text = null;

                if (this.channelSectionTitles.ContainsKey(key))
                {
                    text = this.channelSectionTitles[key];
                }

                if (_title != null)
                {
                    context.DrawText(text, new Point(bounds.Left + Margin.Left + 10, bounds.Top + Margin.Top + top));
                    top += text.Height + 3;
                }

                if (channels != null)
                {
                    if (channels.Count > 0)
                    {
                        for (int index = 0; index < channels.Count; ++index)
                        {
                            ChannelItem channelItem = channels[index];
                            Size requiredSize = channelItem.GetRequiredSize();
                            // Each item gets a rectangle at the channel indent with its own
                            // measured size; the item reads only the rectangle's top-left corner.
                            channelItem.TakeSnapshot(context, new Rect(bounds.Left + Margin.Left + 15, bounds.Top + Margin.Top + top, requiredSize.Width, requiredSize.Height));
                            top += requiredSize.Height;
                        }
                    }
                    else
                    {
                        context.DrawText(_noChannelsText, new Point(bounds.Left + Margin.Left + 15, bounds.Top + Margin.Top + top));
                        top += (_noChannelsText.Height + 5);
                    }
                }

                top += 5;
            }
        }

        private FormattedText _title;
        private FormattedText _noChannelsText;

        private static FormattedText MakeText(string text, double emSize)
        {
            // Returns null for null, empty or whitespace-only text; otherwise builds black Tahoma
            // text at the given size, left to right, in the current culture.
            if (string.IsNullOrWhiteSpace(text))
                return null;
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Tahoma"), emSize, Brushes.Black);
            
        }

    }
}
