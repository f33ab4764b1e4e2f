/*
 * Holds the label and value texts of one test-mode row. Each setter writes only when its target
 * text exists, so a row missing either text silently ignores calls.
 */
namespace CardMaker.Common.TestMode
{
    /// <summary>
    /// テストモードのラベルと値 
    /// </summary>
    public class ItemText
    {
        public MU3Text labelText;
        public MU3Text valueText;

        public void setLabel(string text)
        {
            if (null != labelText)
            {
                labelText.text = text;
            }
        }

        public void setValueOnOff(bool flag, string onText, string offText)
        {
            if (null != valueText)
            {
                valueText.text = flag ? onText : offText;
            }
        }

        public void setValueOnOff(bool flag)
        {
            if (null != valueText)
            {
                // The overload without texts uses fixed "ON" and "OFF" strings.
                valueText.text = flag ? "ON" : "OFF";
            }
        }

        public void setValueInt(int value)
        {
            if (null != valueText)
            {
                valueText.text = value.ToString();
            }
        }

        public void setValueLong(long value)
        {
            if (null != valueText)
            {
                valueText.text = value.ToString();
            }
        }

        public void setValueFloat(float value)
        {
            if (null != valueText)
            {
                // Formatting uses ToString with no format, so the output follows the current
                // culture.
                valueText.text = value.ToString();
            }
        }

        public void setValueString(string text)
        {
            if (null != valueText)
            {
                valueText.text = text;
            }
        }
    }
}
