/*
 * Text for one instructions dialog; the button text defaults to OK.
 */
using System;

[Serializable]
public class InstructionsDialogData
{
    public string instructionsText;
    public string buttonText = "OK";
}
