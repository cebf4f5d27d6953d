/*
 * Implements IExampleService with small operations that exercise the remote endpoint. They cover a
 * DTO round trip, a ref argument, async results, a business exception, the caller's request
 * context and a per-key counter kept on the server.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.Example.Services
{
    public class ExampleService : IExampleService
    {
        /// <summary>
        /// Static, so counts are shared by every instance and request and last until the process
        /// ends.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> stamps = new ConcurrentDictionary<string, int>();

        public OrderDto Total(OrderDto order, int quantity)
        {
            order.Amount = order.Price * quantity;
            // Set only on the server's copy; OrderDto.Note carries no DataMember.
            order.Note = "server";
            return order;
        }

        public int Advance(ref int counter, int step)
        {
            counter += step;
            return counter;
        }

        public async Task<string> GreetAsync(string name)
        {
            await Task.Yield();
            return "hello " + name;
        }

        public Task NotifyAsync(string text) => Task.CompletedTask;

        public void CheckLimit(int amount)
        {
            // The limit is inclusive: 100 passes, 101 throws with code E_LIMIT.
            if (amount > 100)
            {
                throw new BusinessException("amount over limit: " + amount, "E_LIMIT");
            }
        }

        public string WhoAmI() => LogEx.GetTransactionId() + "|" + UserContext.GetUserLanguages() + "|" + UserContext.GetUserSessionID() + "|" + UserContext.GetLoginUser()?.UserID;

        /// <summary>
        /// The first call for a key stores 1 and each later call adds 1 atomically, giving 1, 2, 3,
        /// and so on.
        /// </summary>
        public int Stamp(string key) => stamps.AddOrUpdate(key, 1, (k, v) => v + 1);
    }
}
