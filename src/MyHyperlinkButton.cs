using System;
using System.Windows.Controls;

namespace GifCollage
{
    /// <summary>
    /// A HyperlinkButton that the code can click
    /// </summary>
    public class MyHyperlinkButton : HyperlinkButton
    {
        public void ClickMe()
        {
            OnClick();
        }
    }
}
