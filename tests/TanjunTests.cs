/*
 * Tests the server end to end against a bare document root: static files, index pages and MIME
 * types, HEAD, 404 and a custom error page, PUT and DELETE, and Perl and shebang CGI scripts. Each
 * test starts its own Server, writes files into its root, and checks status codes, content types
 * and bodies over HTTP.
 */
using System.Net;
using System.Text;

namespace BackendTests;

public class TanjunTests
{
    [Fact]
    public async Task StaticFilesIndexMimeAndNotFound()
    {
        using var server = new Server();
        server.Write("index.html", "<p>top</p>");
        server.Write("a.txt", "plain");
        server.Write("メモ 1.txt", "memo");
        Directory.CreateDirectory(server.InRoot("sub"));
        server.Write("sub/index.htm", "sub index");

        var top = await server.Client.GetAsync("/");
        Assert.Equal(HttpStatusCode.OK, top.StatusCode);
        Assert.Equal("text/html", top.Content.Headers.ContentType!.MediaType);
        Assert.Equal("<p>top</p>", await top.Content.ReadAsStringAsync());
        // Requesting /sub with no trailing slash returns sub/index.htm, just as / returned
        // index.html.
        Assert.Equal("sub index", await server.Client.GetStringAsync("/sub"));

        var text = await server.Client.GetAsync("/a.txt");
        Assert.Equal("text/plain", text.Content.Headers.ContentType!.MediaType);
        Assert.Equal("plain", await text.Content.ReadAsStringAsync());
        // The client percent-encodes the Japanese name and the space, so the server must decode
        // the path before it finds the file.
        Assert.Equal("memo", await server.Client.GetStringAsync("/メモ 1.txt"));

        var head = await server.Client.SendAsync(new HttpRequestMessage(HttpMethod.Head, "/a.txt"));
        Assert.Equal(HttpStatusCode.OK, head.StatusCode);
        Assert.Equal("text/plain", head.Content.Headers.ContentType!.MediaType);
        // HEAD keeps the Content-Type a GET would send but returns an empty body.
        Assert.Empty(await head.Content.ReadAsByteArrayAsync());

        var missing = await server.Client.GetAsync("/nothing.html");
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        // The built-in 404 body is UTF-16 text starting with Not Found.
        Assert.StartsWith("Not Found.", Encoding.Unicode.GetString(await missing.Content.ReadAsByteArrayAsync()));

        // Once error.html exists in the root, the same missing path returns that page as
        // text/html.
        server.Write("error.html", "<p>sorry</p>");
        var error = await server.Client.GetAsync("/nothing.html");
        Assert.Equal("text/html", error.Content.Headers.ContentType!.MediaType);
        Assert.Equal("<p>sorry</p>", await error.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task PutWritesAndDeleteRemoves()
    {
        using var server = new Server();

        var created = await server.Client.PutAsync("/new.txt", new StringContent("one"));
        // PUT answers 201 Created for a new file and 200 OK when it replaces an existing one.
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.Equal("one", File.ReadAllText(server.InRoot("new.txt")));

        var replaced = await server.Client.PutAsync("/new.txt", new StringContent("two"));
        Assert.Equal(HttpStatusCode.OK, replaced.StatusCode);
        Assert.Equal("two", File.ReadAllText(server.InRoot("new.txt")));
        // PUT creates no missing directories, so writing into nodir answers 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await server.Client.PutAsync("/nodir/new.txt", new StringContent("x"))).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await server.Client.DeleteAsync("/new.txt")).StatusCode);
        Assert.False(File.Exists(server.InRoot("new.txt")));
        // Deleting a file that is already gone answers 204 No Content, not an error.
        Assert.Equal(HttpStatusCode.NoContent, (await server.Client.DeleteAsync("/new.txt")).StatusCode);
    }

    /// <summary>
    /// Prints a CGI header, then the method, QUERY_STRING and, for POST only, the body read from
    /// standard input, in brackets.
    /// </summary>
    const string EchoScript = """
        print "Content-Type: text/x-echo\n\n";
        my $in = $ENV{REQUEST_METHOD} eq "POST" ? join("", <STDIN>) : "";
        print "$ENV{REQUEST_METHOD} $ENV{QUERY_STRING} [$in]";
        """;

    [Fact]
    public async Task PerlScriptGetsQueryAndPostBody()
    {
        using var server = new Server();
        server.Write("t.pl", EchoScript);

        var get = await server.Client.GetAsync("/t.pl?a=1");
        Assert.Equal(HttpStatusCode.OK, get.StatusCode);
        Assert.Equal("text/x-echo", get.Content.Headers.ContentType!.MediaType);
        // For GET the bracketed part stays empty, giving GET a=1 [].
        Assert.Equal("GET a=1 []", await get.Content.ReadAsStringAsync());

        var post = await server.Client.PostAsync("/t.pl", new StringContent("x=1&y=2"));
        // With no query string QUERY_STRING is empty, hence the two spaces before the body.
        Assert.Equal("POST  [x=1&y=2]", await post.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CgiRunsByItsFirstLine()
    {
        using var server = new Server();
        // The .cgi file runs through the interpreter named on its #! line, while t.pl ran with no
        // such line.
        server.Write("t.cgi", "#!/usr/bin/perl\n" + EchoScript);
        server.Write("bad.cgi", "#!/nonexistent/interpreter\nx\n");

        var ok = await server.Client.GetAsync("/t.cgi?b=2");
        Assert.Equal("text/x-echo", ok.Content.Headers.ContentType!.MediaType);
        Assert.Equal("GET b=2 []", await ok.Content.ReadAsStringAsync());

        var bad = await server.Client.GetAsync("/bad.cgi");
        // An interpreter that cannot be started gives 501 with the UTF-16 body Error.
        Assert.Equal(HttpStatusCode.NotImplemented, bad.StatusCode);
        Assert.Equal("Error.", Encoding.Unicode.GetString(await bad.Content.ReadAsByteArrayAsync()));
    }
}
