// Stand-in for MiniJSON: PetManager imports the namespace and calls nothing in it (it parses with Newtonsoft.Json);
// this one type only makes the namespace exist.
namespace MiniJSON
{
    public static class Json { }
}
