/*
 * Checks exception message codes and the API result envelopes: how ApiResult derives resultCode
 * from flag, how PageOf counts pages, and how Args and Result map and hide JSON fields. The
 * constructor starts a request scope, and transaction IDs on results are compared with
 * LogEx.GetTransactionId within that request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.CommonModels.ApiRequest;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    [Collection("host")]
    public class ResultTypeTests
    {
        public ResultTypeTests(HostFixture fixture)
        {
            fixture.BeginRequest();
        }

        [Fact]
        public void Exceptions_carry_their_codes()
        {
            Assert.Equal("E1", new BusinessException("m", "E1").MesssageCode);
            // A null message is replaced by a fixed default text.
            Assert.Equal("业务异常, 请查看日志系统了解详情", new BusinessException(null).Message);
            Assert.Equal("401", new NotLoginException("login").MesssageCode);
            Assert.Equal("C9", new EFConcurrencyException("changed", "C9").MesssageCode);
            Assert.Null(new EFConcurrencyException("changed").MesssageCode);

            // FrameException defaults to code -1, maps ErrorCode.UnknownError to 500, and accepts
            // a null logger together with an inner exception.
            Assert.Equal(-1, new FrameException(NullLogger.Instance, "m").MesssageCode);
            Assert.Equal(500, new FrameException(NullLogger.Instance, "m", null, ErrorCode.UnknownError).MesssageCode);
            Assert.Equal(7, new FrameException(null, "m", new Exception("x"), 7).MesssageCode);
        }

        [Fact]
        public void ApiResult_code_follows_flag_unless_set()
        {
            var ok = new ApiResult { flag = true };
            // An unset resultCode is 0 on success and 99 on failure. An explicit value such as
            // PartSuccess wins, and the value survives a JSON round trip.
            Assert.Equal(0, ok.resultCode);
            Assert.Equal(99, new ApiResult<int> { flag = false }.resultCode);
            Assert.Equal((int)ResultCode.PartSuccess, new ApiResult<string> { flag = true, resultCode = (int)ResultCode.PartSuccess }.resultCode);
            Assert.Equal(LogEx.GetTransactionId(), ok.transactionId);
            Assert.Equal(0, JsonConvert.DeserializeObject<ApiResult>(JsonConvert.SerializeObject(ok)).resultCode);
        }

        [Fact]
        public void PageOf_takes_page_and_counts_pages()
        {
            var sp = new SearchParameters { PageInfo = new PageInfo { CurrentPage = 2, PageSize = 20, TotalCount = 41 } };
            var page = new PageOf<int>(new List<int> { 1, 2 }, sp);
            Assert.Equal(2, page.pageIndex);
            Assert.Equal(41, page.total);
            // 41 rows at 20 per page need 3 pages, the ceiling of 41 / 20.
            Assert.Equal(3, page.pageCount);
        }

        [Fact]
        public void Args_token_aliases_and_Result_transaction_id()
        {
            // The alias tk is read into token, while cs is not read from JSON and stays null.
            var args = JsonConvert.DeserializeObject<Args<int>>("{\"v\":5,\"tk\":\"abc\",\"cs\":\"secret\"}");
            Assert.Equal(5, args.v);
            Assert.Equal("abc", args.token);
            Assert.Null(args.cs);

            var result = new Result<string> { v = "x", c = HttpStatusCode.OK, Exception = new Exception("hidden") };
            Assert.Equal(LogEx.GetTransactionId(), result.rid);
            string json = JsonConvert.SerializeObject(result);
            // The Exception property is left out of the JSON, and an rid read from JSON replaces
            // the request's transaction ID.
            Assert.DoesNotContain("hidden", json);
            Assert.Equal("r1", JsonConvert.DeserializeObject<Result<string>>("{\"rid\":\"r1\"}").rid);
        }
    }
}
