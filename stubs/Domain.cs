// Stand-in for System.DirectoryServices.ActiveDirectory.Domain, whose GetCurrentDomain() Mono leaves unimplemented.
// Only what Program.cs calls: the logged-on user's DNS domain, read from USERDNSDOMAIN as Windows sets it.
// Compiled only where '$(OS)' != 'Windows_NT', so a Windows build keeps the framework's own class.
namespace System.DirectoryServices.ActiveDirectory
{
    public class Domain
    {
        readonly string name;

        Domain(string name)
        {
            this.name = name;
        }

        public static Domain GetCurrentDomain()
        {
            // Unset USERDNSDOMAIN gives null name; framework throws.
            return new Domain(Environment.GetEnvironmentVariable("USERDNSDOMAIN"));
        }

        public override string ToString()
        {
            return name;
        }
    }
}
