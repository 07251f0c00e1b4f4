// Replaces the cloud member client: its conversions from store values to the cloud's codes.
using System;

namespace JalviNo.eShop.CloudVIpService
{
    public static class Tools
    {
        /// <summary>
        /// 毫秒时间戳，null为当前时间
        /// </summary>
        public static string GetTimeStamp(DateTime? time)
        {
            return new DateTimeOffset(time ?? DateTime.Now).ToUnixTimeMilliseconds().ToString();
        }

        /// <summary>
        /// 优惠方式 1组合优惠2折扣优惠3积分优惠，其他值为2折扣优惠
        /// </summary>
        public static int PreferentialWay(string saleWay)
        {
            int way = SIString.TryInt(saleWay);
            return way >= 1 && way <= 3 ? way : 2;
        }

        /// <summary>
        /// 优惠适用范围 1 折扣类，2 促销类，其他值为1
        /// </summary>
        public static int PriceTypeToOnline(int priceType)
        {
            return priceType == 2 ? 2 : 1;
        }

        /// <summary>
        /// 门店卡状态转云会员状态：门店0为正常；cardFace为卡面状态，只分0作废、1正常，
        /// 否则门店卡状态n对应云会员状态n+1（1正常）
        /// </summary>
        public static int VipStatus2Map(string cardStatus, bool cardFace)
        {
            int status = SIString.TryInt(cardStatus) + 1;
            if (cardFace)
            {
                return status == 1 ? 1 : 0;
            }
            return status;
        }
    }
}
