/*
 * Holds build-time switches and the fixed set of device modes the program accepts, with static
 * helpers that answer questions about that set. Each helper reads supportedDeviceModelList
 * directly, so its contents and order decide whether a mode is supported, whether the mode-switch
 * menu item appears and which display names are offered. Display names come from
 * ProductsConfig.deviceModelMap.
 */
using System;
using System.Collections.Generic;
using GARDENIA.Effectors;
using GARDENIA.AudioProducts;
namespace GARDENIA
{
    /// <summary>
    /// 程序配置
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// 是否显示主窗口
        /// </summary>
        public const bool isShowMainForm = true;
        /// <summary>
        /// 是否传输加密
        /// </summary>
        public const bool isEncryptCommunication = true;
        /// <summary>
        /// 是否输出调试日志
        /// </summary>
        public const bool isOutputDebugLog = true;
        /// <summary>
        /// 是否加载自定义设备的信息（注：如果是通过配置文件加载则此项无效）
        /// </summary>
        public const bool isLoadCustomDeviceInfo = true;
        /// <summary>
        /// 是否输出日志到控制台
        /// </summary>
        public const bool isLogOutputToConsole = true;
        /// <summary>
        /// 是否支持切换设备模式
        /// </summary>
        public const bool isSupportSwitchDeviceModel = true;
        /// <summary>
        /// 是否是OEM版本
        /// </summary>
        public const bool isOEMVersion = false;
        /// <summary>
        /// 设备模式
        /// </summary>
        public static readonly List<DeviceModel> supportedDeviceModelList
            = new List<DeviceModel>()
            {
                DeviceModel.M_3_Driver_Mode,
                DeviceModel.M_2_Classic_mode,
                DeviceModel.M_2_Recording_only_mode,
                DeviceModel.Classic_M_udio_Fast_Track,
                DeviceModel.Classic_Audiophile_2x2m,
                DeviceModel.Classic_M_udio_Fast_Track_Pro,
                DeviceModel.Classic_M_udio_Fast_Track_Pro_Mic,
                DeviceModel.Classic_M_udio_Fast_Track_USB
            };

        /// <summary>
        /// 设备模式是否受支持
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <returns></returns>
        public static bool DeviceModelIsSupported(DeviceModel deviceModel)
        {
            // List.Contains compares enum values by equality in a linear scan, so a mode absent
            // from the list returns false even if it has a map entry.
            return supportedDeviceModelList.Contains(deviceModel);
        }

        /// <summary>
        /// 是否支持不止一种设备模式
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportOverOneDeviceModel()
        {
            // With the eight modes listed at startup this returns true; trimming the list to a
            // single mode makes it false.
            return supportedDeviceModelList.Count > 1;
        }

        /// <summary>
        /// 是否要显示切换设备模式的菜单项
        /// </summary>
        /// <returns></returns>
        public static bool IsShowSwitchDeviceModelMenuItem()
        {
            // Visibility depends only on the list size; the isSupportSwitchDeviceModel constant is
            // not consulted here.
            return IsSupportOverOneDeviceModel();
        }

        /// <summary>
        /// 获取支持的设备模式、全名的列表
        /// </summary>
        public static List<string> GetSupportedDeviceModelList()
        {
            List<string> resultList = new List<string>();
            foreach (DeviceModel deviceModel in supportedDeviceModelList)
            {
                // Modes with no map entry are skipped, and a name already present is not added
                // twice, so two modes mapping to the same name yield one item in first-seen order.
                if (ProductsConfig.deviceModelMap.ContainsKey(deviceModel)
                    && !resultList.Contains(ProductsConfig.deviceModelMap[deviceModel]))
                {
                    resultList.Add(ProductsConfig.deviceModelMap[deviceModel]);
                }
            }
            // A new list is built on each call, and it is empty when no listed mode has a map
            // entry.
            return resultList;
        }
    }
}
