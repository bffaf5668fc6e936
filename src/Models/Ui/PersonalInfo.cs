/*
 * Editable personal profile with up to three mail addresses, each paired with a boolean receive
 * flag, plus the menu and instructor identifiers. All text members are nullable, and the three
 * flags default to false.
 */
#nullable enable
namespace Torrivan.Models.Ui
{
    public class PersonalInfo
    {
        public string? Name { get; set; }
        public string? Kana { get; set; }
        public string? Organization { get; set; }
        public string? Birthday { get; set; }
        public string? Sex { get; set; }
        public string? Tel { get; set; }
        public string? Email1 { get; set; }
        public string? Email2 { get; set; }
        public string? Email3 { get; set; }
        public bool ReceiveEmail1 { get; set; }
        public bool ReceiveEmail2 { get; set; }
        public bool ReceiveEmail3 { get; set; }
        public string? MenuId { get; set; }
        public string? InstructorId { get; set; }
    }
}
