/// <summary>
/// PickerBot whose Initialise override only calls the base version.
/// </summary>
public class GroBot : PickerBot
{
	public override void Initialise(PlantMother mother)
	{
		base.Initialise(mother);
	}
}
