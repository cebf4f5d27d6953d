/*
 * Checks how ParameterHelper.ReplaceParameter rewrites SQL text for a login user. @replace_ and
 * @authoriz_ tokens wrapping a column become filter clauses or are removed, and @user…@ tokens
 * become the user's own values. Each test builds its user in memory and compares the exact output
 * string, spaces included. This class does not join the "host" collection.
 */
using System.Collections.Generic;
using Allevik.Framework.Core.StandardLib.Report;
using Allevik.FrameWorkCore.CommonModels;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    public class ParameterHelperTests
    {
        [Fact]
        public void Domain_and_user_tokens_become_filters()
        {
            var user = new DTO_LOGIN_USER_INFO { AllDomain = new List<string> { "A", "B'C" }, UserID = "o'neil", TTID = "T1", UserName = "N", UserInfoId = "42" };
            // The domain token becomes " and column in (...) " with single quotes doubled, so B'C
            // is written as 'B''C'. User tokens get their quotes doubled but are not wrapped in
            // quotes, so the SQL must supply quotes where it needs them.
            string sql = ParameterHelper.ReplaceParameter("where 1=1 @replace_dm(t.DOMAIN) and u=@userloginid@ and tt='@userttid@' and id=@useruuid@ and n='@userloginname@'", user);
            Assert.Equal("where 1=1  and t.DOMAIN in ('A','B''C')  and u=o''neil and tt='T1' and id=42 and n='N'", sql);
        }

        [Fact]
        public void Several_domain_columns_are_all_replaced_and_no_domains_drop_the_filter()
        {
            var user = new DTO_LOGIN_USER_INFO { AllDomain = new List<string> { "D" } };
            Assert.Equal(" and a.D in ('D')  x  and b.D in ('D') ", ParameterHelper.ReplaceParameter("@replace_dm(a.D) x @replace_dm(b.D)", user));
            user.AllDomain = new List<string>();
            // With an empty domain list, the token is replaced without any filter, leaving only
            // extra spaces.
            Assert.Equal("where   x", ParameterHelper.ReplaceParameter("where @replace_dm(a.D) x", user));
        }

        [Fact]
        public void Customer_filter_applies_to_customer_users_only()
        {
            var user = new DTO_LOGIN_USER_INFO { UserIdentity = "10", CustomerGID = "C1" };
            // The customer filter is added when UserIdentity is 10; with 20, the token is removed.
            Assert.Equal("w  and t.CUS='C1' ", ParameterHelper.ReplaceParameter("w @replace_cu(t.CUS)", user));
            user.UserIdentity = "20";
            Assert.Equal("w  ", ParameterHelper.ReplaceParameter("w @replace_cu(t.CUS)", user));
        }

        [Fact]
        public void Service_provider_filter_by_rights_gid_or_nothing()
        {
            const string sql = "w @replace_sp(t.SP)";
            var user = new DTO_LOGIN_USER_INFO { UserIdentity = "20" };
            // A user with no provider GID and no rights gets 1 = 2, which matches no rows. A GID
            // gives an equality filter, and a rights list gives an IN filter in place of it. An
            // authority list holding 10, or UserIdentity 10, removes the filter.
            Assert.Equal("w  and 1 = 2 ", ParameterHelper.ReplaceParameter(sql, user));
            user.ServiceProviderGID = "G";
            Assert.Equal("w  and t.SP='G' ", ParameterHelper.ReplaceParameter(sql, user));
            user.ListServiceProviderRight = new List<SERVICE_PROVIDER_RIGHT> { new SERVICE_PROVIDER_RIGHT { SERVICE_PROVIDER_GID = "SP1" }, new SERVICE_PROVIDER_RIGHT { SERVICE_PROVIDER_GID = "SP2" } };
            Assert.Equal("w  and t.SP IN ('SP1','SP2') ", ParameterHelper.ReplaceParameter(sql, user));
            user.USER_AUTHORITY_ALL = "10,40";
            Assert.Equal("w  ", ParameterHelper.ReplaceParameter(sql, user));
            Assert.Equal("w  ", ParameterHelper.ReplaceParameter(sql, new DTO_LOGIN_USER_INFO { UserIdentity = "10" }));
        }

        [Fact]
        public void Authoriz_tokens_grant_all_list_rights_or_match_nothing()
        {
            var user = new DTO_LOGIN_USER_INFO
            {
                USER_AUTHORITY_ALL = "10",
                ListCustomerRight = new List<CUSTOMER_RIGHT> { new CUSTOMER_RIGHT { CUSTOMER_ID = "C1" }, new CUSTOMER_RIGHT { CUSTOMER_ID = "C'2" } },
            };
            // Token names match without regard to case. In this output, owner becomes 1=1,
            // customer lists the rights with quotes doubled, and vendor, with no vendor rights,
            // becomes 1=2 at each use. An unknown authoriz token becomes nothing.
            string sql = ParameterHelper.ReplaceParameter("@authoriz_owner(t.OWNER) and @AUTHORIZ_CUSTOMER(t.CUS) and @authoriz_vendor(v.VID) and @authoriz_other(x) or @authoriz_vendor(v.VID)", user);
            Assert.Equal(" 1=1  and  t.CUS IN ('C1','C''2')  and  1=2  and  or  1=2 ", sql);
        }
    }
}
