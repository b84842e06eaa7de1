/*
 * Runs the webtbl, webbtn and webstatus CGI programs copied from bin/www and checks their pages
 * and the tbl.txt file webtbl keeps in the document root.
 */
namespace BackendTests;

public class CgiProgramTests
{
    [Fact]
    public async Task WebtblRegistersQueriesAndClears()
    {
        using var server = new Server(withPrograms: true);

        var registered = await server.Client.GetStringAsync("/webtbl.exe?no=5&mode=R");
        await server.Client.GetStringAsync("/webtbl.exe?no=6&mode=R");
        var rows = File.ReadAllLines(server.InRoot("tbl.txt"));
        Assert.Equal(2, rows.Length);
        // Each row is a timestamp, the number and the mode, tab-separated; two mode R calls leave
        // two rows.
        Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\t5\tR$", rows[0]);
        Assert.EndsWith("\t6\tR", rows[1]);
        // The page lists the file with tabs and newlines written as backslash escapes, so the
        // first row shows as ...\t5\tR\n.
        Assert.Contains(rows[0].Replace("\t", "\\t") + "\\n", registered);

        // A form POST with mode Q for number 5, already registered with R, must report mode QR and
        // echo prestatusstr back as prestatus.
        var query = await server.Client.PostAsync("/webtbl.exe",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["no"] = "5", ["mode"] = "Q", ["prestatusstr"] = "before" }));
        var queried = await query.Content.ReadAsStringAsync();
        Assert.Contains("mode: QR", queried);
        Assert.Contains("prestatus: before", queried);

        // Mode C removes only number 5's rows; the row for 6 is kept unchanged.
        var cleared = await server.Client.GetStringAsync("/webtbl.exe?no=5&mode=C");
        Assert.Equal([rows[1]], File.ReadAllLines(server.InRoot("tbl.txt")));
        Assert.DoesNotContain("\t5\t", cleared);

        // The number 7 & "8" is URL-escaped; the page must HTML-encode it in the no field but show
        // it raw in the escaped table dump.
        var quoted = await server.Client.GetStringAsync("/webtbl.exe?mode=R&no=" + Uri.EscapeDataString("7 & \"8\""));
        Assert.Contains("no: 7 &amp; &quot;8&quot;", quoted);
        Assert.Contains("""\t7 & \"8\"\tR\n""", quoted);
    }

    [Fact]
    public async Task WebbtnShowsPortAndEncodedPost()
    {
        using var server = new Server(withPrograms: true);

        var response = await server.Client.PostAsync("/webbtn.exe",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["no"] = "<b>", ["mode"] = "Q" }));
        var page = await response.Content.ReadAsStringAsync();
        // The webtbl link must carry the port the server actually runs on, here a random loopback
        // port.
        Assert.Contains(":" + server.Port + "/webtbl.exe", page);
        Assert.Contains("&lt;b&gt;", page);
        // The posted <b> may appear only in its HTML-encoded form.
        Assert.DoesNotContain("<b>", page);
        Assert.Contains("mode: Q", page);
    }

    [Fact]
    public async Task WebstatusShowsPort()
    {
        using var server = new Server(withPrograms: true);

        var page = await server.Client.GetStringAsync("/webstatus.exe");
        Assert.Contains("port: " + server.Port, page);
        Assert.Contains(":" + server.Port + "/webtbl.exe", page);
    }
}
