/*
 * Exposes the LCD backlight level as an int for binding, casting to and from LcdBacklightLevel on
 * CxApi.Instance. When the view closes with RevertSettings set, it restores the level held before
 * the first change.
 */
using Tobii.Cx.Client;
using Tobii.Cx.Common;

namespace Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Backlight
{
    public class BacklightModel : BaseModel
    {
        private int _lcdBacklightLevelRevertValue = -1;

        public int BacklightLevel
        {
            get
            {
                return (int)CxApi.Instance.LcdBacklightLevel;
            }
            set
            {
                var setting = (LcdBacklightLevel)value;
                if (CxApi.Instance.LcdBacklightLevel != setting)
                {
                    if (_lcdBacklightLevelRevertValue == -1)
                    {
                        _lcdBacklightLevelRevertValue = BacklightLevel;
                    }

                    CxApi.Instance.LcdBacklightLevel = setting;
                }
            }
        }

        internal override void OnViewClosing()
        {
            if (RevertSettings && _lcdBacklightLevelRevertValue > -1)
            {
                // Going through the setter means nothing is written if the level already equals
                // the saved one.
                BacklightLevel = _lcdBacklightLevelRevertValue;
            }
        }
    }
}
