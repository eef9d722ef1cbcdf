// The in-level tutorials' popup: FtueManager opens, by key, the popup each entry of Resources/FtueData.json names
// (Ftue.prefabName, "FtueOnePanelPopup" by default) and hands the entry to its FtueInitializer, which sets the texts
// the entry's textKeys name by target.
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace Lannodex.Start
{
    public static class FtuePopups
    {
        public static void Register()
        {
            Popups.Register("FtueOnePanelPopup", () =>
            {
                FtueOnePanelPopup popup = Make.Popup<FtueOnePanelPopup>("FtueOnePanelPopup");
                FtueInitializer initializer = popup.gameObject.AddComponent<FtueInitializer>();
                UITextLocalizer body = Make.Object("Body", popup.transform, typeof(RectTransform), typeof(Text), typeof(UITextLocalizer)).GetComponent<UITextLocalizer>();
                Make.Set(initializer, "m_textList", new List<FtueInitializer.FITextElement> { new FtueInitializer.FITextElement { name = "Body", localizer = body } });
                Make.Set(initializer, "m_placementList", new List<FtueInitializer.FIPlacement>());
                Make.Set(initializer, "m_imageList", new List<FtueInitializer.FIImage>());
                Make.Set(popup, "m_ftueInitializer", initializer);
                return popup.gameObject;
            });
        }
    }
}
