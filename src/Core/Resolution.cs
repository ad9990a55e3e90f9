/*
 * Holds a display name that is never null and prints as that name.
 */
namespace RFLauncher.Core
{
    public class Resolution
    {
        public string Name { get; private set; }

        public Resolution(string name)
        {
            Name = name ?? "";
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
