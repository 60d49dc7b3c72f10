/*
 * A struct of four read-only strings that get their values only through CipherEngine calls. The
 * constructor, Serialize, Deserialize and ToBytes each put their inputs into an object array, get
 * an engine and a stream from SessionProvider, and call Execute or Invoke with an identifier
 * string. Instance members put a boxed copy of the struct in slot zero and copy it back
 * afterwards.
 */
using System.IO;

internal struct TokenBundle
{
    public readonly string FirstValue;

    public readonly string SecondValue;

    public readonly string ThirdValue;

    public readonly string FourthValue;

    private TokenBundle(string firstValue, string secondValue, string thirdValue, string fourthValue)
    {
        // A struct constructor must assign this before using it. The fields are filled only when
        // the engine replaces args[0].
        this = default(TokenBundle);
        var args = new object[5];
        args[0] = this;
        args[1] = firstValue;
        args[2] = secondValue;
        args[3] = thirdValue;
        args[4] = fourthValue;
        CipherEngine engine = SessionProvider.GetConnection();
        Stream stream = SessionProvider.GetStream();
        try
        {
            engine.Execute(stream, "]Y2%oQFXST", args);
        }
        finally
        {
            // Copying back in finally keeps whatever the engine wrote to slot zero, even if
            // Execute throws.
            this = (TokenBundle)args[0];
        }
    }

    public static byte[] Serialize(string firstValue, string secondValue, string thirdValue)
    {
        var args = new object[3];
        args[0] = firstValue;
        args[1] = secondValue;
        args[2] = thirdValue;
        return (byte[])SessionProvider.GetConnection().Invoke(SessionProvider.GetStream(), "", args);
    }

    public static TokenBundle? Deserialize(byte[] data, string key)
    {
        var args = new object[2];
        args[0] = data;
        args[1] = key;
        // The cast to a nullable type means a null result from Invoke comes back as null rather
        // than throwing.
        return (TokenBundle?)SessionProvider.GetConnection().Invoke(SessionProvider.GetStream(), "", args);
    }

    private byte[] ToBytes()
    {
        var args = new object[1];
        args[0] = this;
        CipherEngine engine = SessionProvider.GetConnection();
        Stream stream = SessionProvider.GetStream();
        try
        {
            return (byte[])engine.Invoke(stream, "", args);
        }
        finally
        {
            // The copy back keeps any change the engine made to the boxed instance.
            this = (TokenBundle)args[0];
        }
    }
}
