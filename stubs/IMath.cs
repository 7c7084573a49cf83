// Stand-in for Zenrolor.Maths.IMath, the Zenrolor runtime's plug-in interface of math functions.
namespace Zenrolor.Maths
{
    public interface IMath
    {
        string Name { get; }

        string Caption { get; }

        object Execute(string[] parameters, object[] buff, string equipBrand);
    }
}
