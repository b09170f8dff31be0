/// <summary>
/// PickerBot variant whose TotalDuration constant of 4 hides the base value 5.
/// </summary>
public class FleaBot : PickerBot
{
	new public const float TotalDuration = 4; // hardstop
}
