/*
 * Checks how the web data hub expands request templates and evaluates conditions, using a fixed
 * chain of two requests. Request 0 holds an already parsed JSON response, and request 1 is the
 * current request that carries the template under test. Expand passes a template to
 * ExpressionParser.GetArgs with a new variable dictionary each time, so no state passes from one
 * assertion to the next. The condition tests call ConditionParser directly on the same chain. The
 * class joins the host collection, so the shared host has started before any expansion runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Allevik.FrameWorkCore.WebDataHub;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Hub
{
    [Collection("host")]
    public class TemplateTests
    {
        /// <summary>
        /// The fixture is taken only so that xUnit builds and starts the shared host; nothing from
        /// it is kept.
        /// </summary>
        public TemplateTests(HostFixture fixture)
        {
        }

        /// <summary>
        /// Request 0 answered {"code":0,"data":{"token":"a b&c","count":2,"list":[{"id":1},{"id":2}]}};
        /// request 1 is the one being expanded with the given template.
        /// </summary>
        private static RequestCollenction Chain(string template)
        {
            // Request 0 has a Json response and no RequestConfig. The response[0] paths in these
            // tests read from it, including data.count, data.token and the two-item data.list.
            var first = new RequestContext
            {
                Seq = 0,
                MyResponse = new Response { ResultType = ResponseType.Json, JsonObj = JObject.Parse("{\"code\":0,\"data\":{\"token\":\"a b&c\",\"count\":2,\"list\":[{\"id\":1},{\"id\":2}]}}") }
            };
            // Request 1 stores the template in its config, but Expand also passes the same text to
            // GetArgs as its first argument.
            var second = new RequestContext { Seq = 1, Request = new RequestConfig { RequestTemplate = template } };
            return new RequestCollenction { Name = "demo", Requests = new[] { first, second } };
        }

        private static string Expand(string template)
        {
            var requests = Chain(template);
            // The dictionary is new on every call and is passed by ref, so anything GetArgs
            // records in it stays within this one expansion.
            var vars = new Dictionary<string, object>();
            return ExpressionParser.GetArgs(template, requests.Requests[1], requests, ref vars);
        }

        [Fact]
        public void GetArgs_expands_functions()
        {
            // Only the @exp(...) part inside the JSON string is replaced, and the quotes and keys
            // around it are kept. The 16-length result on the next line is characters 9 to 24 of
            // this 32-length one, so u1+secret and u1secret hash alike: the + joins the two
            // pieces.
            Assert.Equal("{\"sign\":\"404c08025a2844a407daeb3aa4641fa4\"}", Expand("{\"sign\":\"@exp(md5(32,utf-8,u1+secret))\"}"));
            Assert.Equal("5a2844a407daeb3a", Expand("@exp(md5(16,utf-8,u1secret))"));
            Assert.Equal("XUFAKrxLKna5cZ2REBfFkg==", Expand("@exp(md5base64(utf-8,hello))"));
            Assert.Equal("aGVsbG8=", Expand("@exp(base64(utf-8,hello))"));
            Assert.Equal("hello", Expand("@exp(d_base64(utf-8,aGVsbG8=))"));
            // aes takes key, mode, padding, IV and text. The next assertion nests it inside d_aes,
            // which shows that an inner call's result becomes an argument of the outer call.
            Assert.Equal("e+3OsGVfOJQQaXifNkYgkQ==", Expand("@exp(aes(0123456789abcdef,CBC,PKCS7,fedcba9876543210,hello))"));
            Assert.Equal("hello", Expand("@exp(d_aes(0123456789abcdef,CBC,PKCS7,fedcba9876543210,aes(0123456789abcdef,CBC,PKCS7,fedcba9876543210,hello)))"));
            // Without an IV both sides use the same one.
            Assert.Equal("hello", Expand("@exp(d_aes(0123456789abcdef,CBC,PKCS7,aes(0123456789abcdef,CBC,PKCS7,hello)))"));
            // sha(k,hello) yields the key, an underscore and the text, not a hex digest.
            Assert.Equal("k_hello", Expand("@exp(sha(k,hello))"));
            // The argument of now is a day offset from today, and the result is formatted as
            // yyyy-MM-dd.
            Assert.Equal(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), Expand("@exp(now(-1))"));
            // gbk comes from the code pages that the framework's start registers.
            Assert.Equal("bcce109775e8e1972e9f5fcda3e12895", Expand("@exp(md5(32,gbk,中文))"));
            // "default" (what an empty encoding becomes) names the default encoding, UTF-8.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Expand("@exp(md5(32,default,abc))"));
        }

        [Fact]
        public void GetArgs_reads_earlier_responses_and_loops()
        {
            // @foreach(item in path)@{ body @} repeats the body once for each element of the
            // array, and @item.id reads a field of the current element. The comma after each
            // element is kept, which leaves a trailing one. urlencode turns the space into + and &
            // into %26.
            string template = "{\"token\":\"@exp(urlencode(response[0].data.token))\",\"ids\":[@foreach(item in response[0].data.list)@{\"@item.id\",@}]}";
            Assert.Equal("{\"token\":\"a+b%26c\",\"ids\":[\"1\",\"2\",]}", Expand(template));
            // A nested loop sees the outer item of each pass.
            Assert.Equal("[11,12,21,22,]", Expand("[@foreach(item in response[0].data.list)@{@foreach(j in response[0].data.list)@{@item.id@j.id,@}@}]"));
        }

        [Fact]
        public void GetArgs_error_paths()
        {
            // Brackets outside @exp, a function with bad arguments, and an argument the parser cannot
            // reduce (a space) leave text in place instead of throwing or recursing without end.
            Assert.Equal("(x) " + DateTime.Now.ToString("yyyy-MM-dd"), Expand("(x) @exp(now(0))"));
            // md5 with a non-numeric length expands to an empty string, while the brackets around
            // the call stay.
            Assert.Equal("[]", Expand("[@exp(md5(x,utf-8,abc))]"));
            Assert.Equal("@exp(urlencode(a b))", Expand("@exp(urlencode(a b))"));
        }

        [Fact]
        public void ConditionParser_compares_response_values()
        {
            var requests = Chain("{}");
            var current = requests.Requests[1];
            // Parser returns the current request when the condition holds and null when it does
            // not. Spaces around the operator are optional, as the next line shows.
            Assert.Same(current, ConditionParser.Parser("response[0].code == 0", current, requests, out _, out _));
            Assert.Null(ConditionParser.Parser("response[0].code==1", current, requests, out _, out _));
            Assert.Same(current, ConditionParser.Parser("response[0].data.count>1", current, requests, out _, out _));
            Assert.Null(ConditionParser.Parser("response[0].data.count<1", current, requests, out _, out _));
            // A path that does not exist compares equal to null, is not equal to x, and counts as
            // different from 0 under <>.
            Assert.Same(current, ConditionParser.Parser("response[0].data.missing==null", current, requests, out _, out _));
            Assert.Null(ConditionParser.Parser("response[0].data.missing==x", current, requests, out _, out _));
            Assert.Same(current, ConditionParser.Parser("response[0].data.missing<>0", current, requests, out _, out _));
            Assert.Null(ConditionParser.Parser("response[0].code<>0", current, requests, out _, out _));

            // The "name in path" form returns the current request and, through the out parameters,
            // the array it points at and the loop variable's name.
            Assert.Same(current, ConditionParser.Parser("item in response[0].data.list", current, requests, out JToken list, out string itemName));
            Assert.Equal("item", itemName);
            Assert.Equal(2, list.Count());
        }

        [Fact]
        public void MultConditionParser_combines_conditions()
        {
            var requests = Chain("{}");
            var current = requests.Requests[1];
            // A single = works as equality here, and && and || combine the conditions. The || case
            // is true because count 2 is below 3, although code is not 1.
            Assert.True(ConditionParser.MultConditionParser("response[0].code = 0 && response[0].data.count > 1", current, requests));
            Assert.False(ConditionParser.MultConditionParser("response[0].code = 1 && response[0].data.count > 1", current, requests));
            Assert.True(ConditionParser.MultConditionParser("response[0].code == 1 || response[0].data.count < 3", current, requests));
        }
    }
}
