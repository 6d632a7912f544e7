using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AgentControlLibrary
{
    /// <summary>
    /// Interaction logic for ChatListControl.xaml
    /// </summary>
    public partial class ChatListControl : UserControl
    {
        public event EventHandler MessageAdded;

        /// <summary>
        /// One indicator line per sender ID, below the messages; its Tag holds the sender's name.
        /// </summary>
        private Dictionary<string, TextBlock> indicators = new Dictionary<string, TextBlock>();

        /// <summary>
        /// The number of chat messages; indicator lines are not counted.
        /// </summary>
        public int Count
        {
            get { return MessagesPanel.Children.Count; }
        }

        public ChatListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Own messages stand on the right on a blue balloon, the others on the left on grey.
        /// </summary>
        public void AddMessage(bool isMe, string senderId, string senderName, string message)
        {
            StackPanel balloon = new StackPanel();
            balloon.Children.Add(new TextBlock { Text = senderName, FontWeight = FontWeights.SemiBold, FontSize = 10 });
            balloon.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });

            Border border = new Border
            {
                Child = balloon,
                Tag = senderId,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 3, 6, 3),
                Margin = isMe ? new Thickness(40, 2, 4, 2) : new Thickness(4, 2, 40, 2),
                HorizontalAlignment = isMe ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                Background = new SolidColorBrush(isMe ? Color.FromRgb(214, 232, 250) : Color.FromRgb(239, 239, 239))
            };
            MessagesPanel.Children.Add(border);

            if (MessageAdded != null)
                MessageAdded(this, EventArgs.Empty);
        }

        public void AddTypingMessage(string senderId, string senderName)
        {
            TextBlock line;
            if (!indicators.TryGetValue(senderId, out line))
            {
                line = new TextBlock { Foreground = Brushes.Gray, FontStyle = FontStyles.Italic, Margin = new Thickness(4, 2, 4, 2) };
                IndicatorsPanel.Children.Add(line);
                indicators[senderId] = line;
            }
            line.Tag = senderName;
            line.Text = senderName + " is typing...";
        }

        public void DeleteTypingMessage(string senderId)
        {
            TextBlock line;
            if (indicators.TryGetValue(senderId, out line))
            {
                IndicatorsPanel.Children.Remove(line);
                indicators.Remove(senderId);
            }
        }

        /// <summary>
        /// Turns the sender's indicator line into "has entered text"; a sender without one has no
        /// name known here and gets none.
        /// </summary>
        public void AddChatEnteredMessage(string senderId)
        {
            TextBlock line;
            if (indicators.TryGetValue(senderId, out line))
            {
                line.Text = line.Tag + " has entered text";
            }
        }
    }
}
