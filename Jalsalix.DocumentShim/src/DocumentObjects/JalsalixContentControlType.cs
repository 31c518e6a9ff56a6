/*
 * Content control kinds with explicit values 0 to 9, so each member's integer stays fixed when
 * cast or stored.
 */
namespace Jalsalix.DocumentShim.DocumentObjects
{
    public enum JalsalixContentControlType
    {
        RichText = 0,
        Text = 1,
        Picture = 2,
        ComboBox = 3,
        DropdownList = 4,
        BuildingBlockGallery = 5,
        Date = 6,
        Group = 7,
        CheckBox = 8,
        RepeatingSection = 9,
    }
}
