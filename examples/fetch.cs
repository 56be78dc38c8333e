#:project ../src/BackEnd.csproj
// Prints the body of the URL given, its length in bytes and, through a caller-owned client, the status code.
using ObdaRo;

string uri = args[0];
Console.WriteLine(await Http.GetAsync<string>(uri));
Console.WriteLine((await Http.GetAsync<byte[]>(uri)).Length + " bytes");
using (HttpClient httpClient = new HttpClient())
{
    using (HttpResponseMessage response = await Http.GetAsync<HttpResponseMessage>(uri, httpClient))
    {
        Console.WriteLine((int)response.StatusCode);
    }
}
