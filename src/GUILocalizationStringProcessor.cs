/*
 * Localizes the listed labels once at start: each label's authored text is used as a key and
 * replaced by its localized string. A null entry throws, stopping the loop and leaving later
 * labels untranslated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUILocalizationStringProcessor : MonoBehaviour
{
    public List<UILabel> uiLabels;

    // Use this for initialization
    void Start ()
    {
        LocalizationManager localizationManager = SharedManagers.localizationManager;
        int uiLabelCount = uiLabels.Count;
        for (int i = 0; i < uiLabelCount; i++)
        {
            UILabel uiLabel = uiLabels[i];
            if (uiLabel == null)
            {
                throw new ArgumentException("UILabel for localization set to null in Localization String Processor.");
            }
            string stringKey = uiLabel.text;
            uiLabel.text = localizationManager.GetLocalizedString(stringKey, null);
        }
    }
}
