/*
 * Exercises the exception helpers inside a running host. Error mails are found by polling a
 * Maildir for a per-test GUID marker and decoding each file. Context, message and parameter text
 * is checked directly. Classes in the "host" collection do not run in parallel with each other.
 * Tests that set a login user or an HttpContext undo it in finally blocks, so a failed assertion
 * still leaves neither behind for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.UserSession;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    [Collection("host")]
    public class ExceptionToolTests
    {
        /// <summary>
        /// The "new" folder where sent error mails are expected to appear. WaitForMails reads every
        /// file here, so mails from earlier tests are told apart only by the marker.
        /// </summary>
        private const string MailDir = "/tmp/allevik-mail/new";
        private readonly HostFixture fixture;

        public ExceptionToolTests(HostFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new class instance per test, so a fresh request scope is started
            // before each Fact.
            fixture.BeginRequest();
        }

        [Fact]
        public void SaveTopBug_mails_the_exception_context_to_TopErrorTo()
        {
            // A fresh GUID marker separates this test's mail from any other mail already in the
            // shared folder.
            string marker = "bug-" + Guid.NewGuid().ToString("N");
            ExceptionTool.SaveTTTTTTTTopBug(new InvalidOperationException("outer " + marker, new Exception("inner cause")), "title " + marker);

            // The mail can land after the call returns, so it is polled for rather than read at
            // once.
            var mails = WaitForMails(marker, 1);
            string mail = mails.Single();
            // The envelope headers are checked as well as the body. The body must hold the title
            // line and also the inner exception's message, not only the outer one.
            Assert.Contains("X-RcptTo: bugs@localhost", mail);
            Assert.Contains("X-MailFrom: allevik@localhost", mail);
            Assert.Contains("标题:title " + marker, mail);
            Assert.Contains("inner cause", mail);
        }

        [Fact]
        public void CreateWarning_mails_each_message_once_a_day()
        {
            string marker = "warn-" + Guid.NewGuid().ToString("N");
            // Sending the same text twice in a row must produce a single mail.
            ExceptionTool.CreateWarning(marker);
            ExceptionTool.CreateWarning(marker);
            WaitForMails(marker, 1);
            // Gives a late duplicate time to arrive before the recount. WaitForMails returns as
            // soon as one mail is present, so without the pause a second mail still on its way
            // could be missed.
            Thread.Sleep(1500);
            Assert.Single(WaitForMails(marker, 1));
        }

        [Fact]
        public void Exception_context_names_title_api_user_and_every_inner_exception()
        {
            var ex = new Exception("top", new Exception("middle", new Exception("bottom")));
            // The context is a set of lines, each ending in <br />. With no login user, the
            // operator line shows the not-logged-in text.
            string text = ExceptionTool.GetExceptionContext(ex, "my title").ToString();
            Assert.Contains("标题:my title<br />", text);
            Assert.Contains("访问地址:http://127.0.0.1:5080/<br />", text);
            Assert.Contains("操作人:未登录<br />", text);
            Assert.Contains("服务器:" + System.Environment.MachineName, text);

            string simple = ExceptionTool.GetSimpleErrorMsgException(ex);
            // One message per line, from the outermost exception down. Three nested exceptions
            // therefore give three trimmed lines in order: top, middle, bottom.
            Assert.Equal(new[] { "top", "middle", "bottom" }, simple.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));

            // With a user set, the context adds the user ID and a tenant line that joins TTID and
            // TTName with a comma, e.g. T9,Tenant Nine.
            UserContext.SetLogicalLoginUser(new DTO_LOGIN_USER_INFO { UserID = "u1", TTID = "T9", TTName = "Tenant Nine" }, null);
            try
            {
                text = ExceptionTool.GetExceptionContext(ex, "t").ToString();
                Assert.Contains("操作人:u1<br />", text);
                Assert.Contains("租户ID:T9,Tenant Nine<br />", text);
                Assert.Contains("操作人:u1<br />", ExceptionTool.GetSimpleErrorMsgByServer("m"));
                Assert.Contains("标题:t2<br />", ExceptionTool.GetSimpleErrorMsgByServerException(ex, "t2"));
            }
            finally
            {
                // Clears the logical user even when an assertion fails.
                UserContext.SetLogicalLoginUser(null, null);
            }

            var entry = ExceptionTool.GettServerErrorEntry("ns", ex);
            // State is 1 when an exception is passed and 0 when it is null.
            Assert.Equal(1, entry.State);
            Assert.Equal(0, ExceptionTool.GettServerErrorEntry("ns", null).State);
        }

        [Fact]
        public void Request_parameters_list_query_form_and_json_body()
        {
            var accessor = fixture.App.Services.GetRequiredService<IHttpContextAccessor>();
            // The accessor is pointed at this context, so the request read through the factory's
            // Context is this one.
            var http = new DefaultHttpContext();
            http.Request.QueryString = new QueryString("?a=1&b=x");
            http.Request.ContentType = "application/json";
            http.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes("{\"k\":2}"));
            accessor.HttpContext = http;
            try
            {
                // Query pairs come out as " key:value," run together, and a JSON body follows
                // after InputStream:. The body stream must be back at position 0 afterwards, so
                // later readers still see the whole body.
                Assert.Equal(" a:1, b:x,InputStream:{\"k\":2}", ExceptionTool.GetParametersFromRequest(AllevikHttpContextFactory.Context));
                Assert.Equal(0, http.Request.Body.Position);

                // With a form content type, the form fields follow the query pairs in the same
                // shape, and the JSON still in the body is not included.
                http.Request.ContentType = "application/x-www-form-urlencoded";
                http.Request.Form = new FormCollection(new Dictionary<string, StringValues> { ["f"] = "9" });
                Assert.Equal(" a:1, b:x, f:9,", ExceptionTool.GetParametersFromRequest(AllevikHttpContextFactory.Context));
            }
            finally
            {
                // Detaches the context even on failure, so other tests do not see this request.
                accessor.HttpContext = null;
            }
            // No request: the failure turns into the fixed text.
            Assert.Equal("获取参数错误", ExceptionTool.GetParametersFromRequest(AllevikHttpContextFactory.Context));
            // Action arguments are serialized as JSON; null gives an empty string.
            Assert.Equal("{\"id\":3}", ExceptionTool.GetParametersFromHttpActionContext(new Dictionary<string, object> { ["id"] = 3 }));
            Assert.Equal("", ExceptionTool.GetParametersFromHttpActionContext(null));
        }

        /// <summary>
        /// Waits until at least count messages of the Maildir contain the marker, and returns their decoded text.
        /// </summary>
        private static List<string> WaitForMails(string marker, int count)
        {
            var found = new List<string>();
            // At most 100 passes with a 100 ms pause each, about ten seconds in all. The loop
            // stops once enough matching mails exist, and each pass rereads the whole folder.
            for (int i = 0; i < 100 && found.Count < count; i++)
            {
                Thread.Sleep(100);
                // A missing folder counts as no mail yet rather than throwing.
                found = Directory.Exists(MailDir)
                    ? Directory.GetFiles(MailDir).Select(f => Decode(File.ReadAllText(f))).Where(m => m.Contains(marker)).ToList()
                    : new List<string>();
            }
            // Fails with the marker in the message when time runs out.
            Assert.True(found.Count >= count, "no mail with " + marker);
            return found;
        }

        /// <summary>
        /// The headers followed by the body, the body decoded when sent as base64 or quoted-printable.
        /// </summary>
        private static string Decode(string raw)
        {
            // Normalizing CRLF first lets a single blank-line search find the end of the headers,
            // whatever line endings the file uses.
            raw = raw.Replace("\r\n", "\n");
            int split = raw.IndexOf("\n\n", StringComparison.Ordinal);
            // With no blank line there is no body, so the text is returned unchanged.
            if (split < 0)
            {
                return raw;
            }
            string head = raw.Substring(0, split), body = raw.Substring(split + 2);
            if (head.Contains("Content-Transfer-Encoding: base64"))
            {
                // Base64 bodies are wrapped across lines, so all whitespace is removed before
                // decoding the bytes as UTF-8.
                body = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(body, @"\s", "")));
            }
            else if (head.Contains("Content-Transfer-Encoding: quoted-printable"))
            {
                var bytes = new List<byte>();
                // Soft line breaks (an = at the end of a line) are removed first, so an escape
                // split across two lines is rejoined before decoding.
                body = body.Replace("=\n", "");
                for (int i = 0; i < body.Length; i++)
                {
                    // An = with two characters after it is read as a hex byte, e.g. =4A becomes
                    // 0x4A. An = in the last two positions is kept as a literal character.
                    if (body[i] == '=' && i + 2 < body.Length)
                    {
                        bytes.Add(Convert.ToByte(body.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else
                    {
                        // Other characters are copied as single bytes. Collecting all the bytes
                        // first lets multi-byte UTF-8 sequences decode together at the end.
                        bytes.Add((byte)body[i]);
                    }
                }
                body = Encoding.UTF8.GetString(bytes.ToArray());
            }
            // Rejoins head and body with one blank line, so callers can search headers and decoded
            // body in a single string.
            return head + "\n\n" + body;
        }
    }
}
