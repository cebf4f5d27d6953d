using System;

namespace Allevik.FrameWorkCore.Router
{
    /// <summary>
    /// 路由分配管理器
    /// </summary>
    public class RouterManager
    {
        /// <summary>
        /// 获取数据池值
        /// </summary>
        /// <returns></returns>
        public static int GetPool(IUri uri)
        {
            // Always pool 0, whatever the uri.
            return 0;
        }

        /// <summary>
        /// 通过时间来获取指定范围内的随机操作  注意：此种方法不要高频次使用，极有可能在某种情况下会生成重复的时间，
        /// 如果是用与分摊路由表数据存储面区这样低频率的操作，那么使用此种方式，可达到无需记录计数值，维持已
        /// 经创建数据的算法是可取的,如果在其他场合请自行考虑重复值问题
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <returns></returns>
        public static int GetRandom(int min, int max)
        {
            // The seed is only the millisecond (0-999), so calls in the same millisecond return
            // the same value; the result is in [min, max), with max excluded.
            return new Random(DateTime.Now.Millisecond).Next(min, max);
        }
    }
}
