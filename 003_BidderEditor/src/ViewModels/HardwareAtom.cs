/*
 * Reads machine identity data: CPU, board, BIOS, memory, network adapters, IPv4 addresses, OS,
 * computer name and disks. Most of it comes from WMI classes, and single-value reads take only the
 * first instance. Every read catches its own exceptions and falls back to "" or an empty list. The
 * single-value reads and the Str methods then pass through FormatEmpty, where FormatUnknownSort
 * decides whether an empty result becomes "", "无法获取" or an exception. List readers sort their
 * output; the list formatter joins at most three non-blank entries with "、". IP relies on Mac to
 * choose adapters, and ReadDisksBySmart parses smartctl.exe JSON into gdisk, device and
 * scanresult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Core.Services;
using Core.Utils;
using static Core.Utils.WinAPIUtil;

namespace BidderEditor.ViewModels
{
    public class HardwareAtom
    {
        /// <summary>
        ///     当读取操作遇到未知异常时如何返回，默认为回返EmptyString
        /// </summary>
        public HardwareUnknownEnum FormatUnknownSort { get; set; } = HardwareUnknownEnum.EmptyString;

        /// <summary>
        ///     获取CPU厂商 示例：GenuineIntel AuthenticAMD
        /// </summary>
        public string CPUCompany()
        {
            // Stays "" if WMI throws, has no instance, or the property value is null (its ToString
            // then throws and is caught), so FormatEmpty decides what the caller gets.
            string cpu = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                // Only the first Win32_Processor instance is read, so on a machine with several
                // processors the others are ignored. The other CPU, board, OS and memory-size
                // readers follow the same first-instance pattern.
                foreach (ManagementObject item in mc.GetInstances())
                {
                    cpu = item.Properties["Manufacturer"].Value.ToString();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(cpu, "无法获取CPU信息[Manufacturer]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取CPU名称 比如: AMD Ryzen 7 3700X 8-Core Processor
        /// </summary>
        public string CPUCaption()
        {
            string cpu = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    cpu = item.Properties["Name"].Value.ToString();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(cpu, "无法获取CPU信息[Name]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取CPU系列号
        ///     比如：BFEBFBFF 20000900 00000000 078BFBFF
        /// </summary>
        [Obsolete("请改用 CPU_ProcessorId，这个名字太误导了，获取的不是序列号")]
        public string CPUSerial()
        {
            return CPU_ProcessorId();
        }

        /// <summary>
        ///     获取CPU系列号
        ///     比如：BFEBFBFF 20000900 00000000 078BFBFF
        /// </summary>
        public string CPU_ProcessorId()
        {
            string processorId = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    processorId = item.Properties["ProcessorId"].Value.ToString();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(processorId, "无法获取CPU信息[ProcessorId]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取主板厂商 比如：ASRock/Micro-Star
        /// </summary>
        public string BoardCompany()
        {
            string mb = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_BaseBoard");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    // Board values are trimmed here. The CPU readers leave theirs untrimmed, but
                    // FormatEmpty trims whatever it returns.
                    mb = item.Properties["Manufacturer"].Value.ToString().Trim();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(mb, "无法获取主板信息[Manufacturer]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取主板名称 ROG CROSSHAIR VIII HERO
        /// </summary>
        public string BoardProduct()
        {
            string mb = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_BaseBoard");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    mb = item.Properties["Product"].Value.ToString().Trim();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(mb, "无法获取主板信息[Product]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取主板序列号 190960503101063
        /// </summary>
        public string BoardID()
        {
            string mb = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_BaseBoard");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    mb = item.Properties["SerialNumber"].Value.ToString().Trim();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(mb, "无法获取主板信息[SerialNumber]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取主板厂商和名称 比如：ASRock/Micro-Star Corporation ROG CROSSHAIR VIII HERO
        /// </summary>
        public string BoardCaption()
        {
            // The space is always present, and FormatEmpty trims it: Company "ASRock" with an
            // empty Product gives "ASRock". Under MessageString, two failed parts give "无法获取
            // 无法获取", which is not treated as empty. Under Exception, BoardCompany throws before
            // BoardProduct runs.
            string mb = BoardCompany() + " " + BoardProduct();
            return FormatEmpty(mb, "无法获取主板信息，请换台电脑重新生成！");
        }

        /// <summary>
        ///     Win32_BIOS比较特殊，返回厂商 版本 介质类型 比如：American Megatrends Inc. 1.4.0.c ROM
        /// </summary>
        /// <returns>American Megatrends Inc. 0810     BIOS Date:06/14/16 09:01:25 Ver: 08.00.04</returns>
        public string BIOS()
        {
            string bIOS = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_BIOS");
                foreach (ManagementBaseObject item in mc.GetInstances())
                {
                    // All three properties must be non-null; a null one makes ToString throw, the
                    // catch keeps "", and the three parts are then reported as one missing value.
                    bIOS = item["Manufacturer"].ToString().Trim() + " " +
                           item["SMBIOSBIOSVersion"].ToString().Trim() + " " + item["Caption"].ToString().Trim();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(bIOS, "无法获取BIOS信息，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取内存规格，返回一个[插槽位置 产家 零件编号]
        ///     比如：["P0 CHANNEL A0 DIMM0", "P1 CHANNEL A1 DIMM0"]
        /// </summary>
        public List<string> MemoryCaption()
        {
            List<string> list = new List<string>();
            try
            {
                ManagementClass mc = new ManagementClass("Win32_PhysicalMemory");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    // Null parts become empty strings, but the separating spaces stay. For
                    // example, DeviceLocator "DIMM0", a null Manufacturer and PartNumber "X" give
                    // "DIMM0  X" after Trim, with the inner double space kept.
                    string mc1 = item.Properties["DeviceLocator"].Value?.ToString() + " " +
                                 item.Properties["Manufacturer"].Value?.ToString() + " " +
                                 item.Properties["PartNumber"].Value?.ToString();
                    mc1 = mc1.Trim();
                    // Identical descriptions collapse to one entry. Sorting with the default
                    // comparer makes the output order independent of the order WMI reports
                    // modules.
                    if (!list.Contains(mc1))
                    {
                        list.Add(mc1);
                    }
                }

                list.Sort();
            }
            catch (Exception)
            {
            }

            return list;
        }

        /// <summary>
        ///     获取内存规格，返回一个[插槽位置 产家 零件编号]
        ///     比如："P0 CHANNEL A0 DIMM0、P1 CHANNEL A1 DIMM0"
        /// </summary>
        public string MemoryCaptionStr()
        {
            List<string> list = MemoryCaption();
            return FormatEmpty(list, "无法获取内存信息[Caption]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取内存序列号
        ///     比如：["2731A2C0", "2831A110"]
        /// </summary>
        public List<string> MemorySerial()
        {
            List<string> list = new List<string>();
            try
            {
                ManagementClass mc = new ManagementClass("Win32_PhysicalMemory");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    // A null serial becomes "" and is still added (once, given the Contains
                    // check). The list formatter skips blank entries, so it does not appear in
                    // MemorySerialStr.
                    string mc1 = item.Properties["SerialNumber"].Value?.ToString() ?? "";
                    mc1 = mc1.Trim();
                    if (!list.Contains(mc1))
                    {
                        list.Add(mc1);
                    }
                }

                list.Sort();
            }
            catch (Exception)
            {
            }

            return list;
        }

        /// <summary>
        ///     获取内存序列号
        ///     比如："2731A2C0、2831A110"
        /// </summary>
        public string MemorySerialStr()
        {
            List<string> list = MemorySerial();
            return FormatEmpty(list, "无法获取内存信息[SerialNumber]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取内存总大小
        /// </summary>
        public string MemorySize()
        {
            string mc1 = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    // The raw TotalPhysicalMemory value is returned as text, a byte count, with no
                    // unit conversion.
                    mc1 = item["TotalPhysicalMemory"].ToString();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(mc1, "无法获取内存信息[TotalPhysicalMemory]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取网卡名称，只获取PCI设备里面的，排除USB虚拟网卡
        ///     比如：["Realtek PCIe GBE Family Controller", "Qualcomm QCA61x4A"]
        ///     如果你更换系统，发现网卡名称丢了，打开设备管理器，蒋硬件ID进行搜素，然后重装相应的驱动
        /// </summary>
        public List<string> NetworkCaption(bool onlyEnabled = true)
        {
            List<string> list = new List<string>();
            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapter");

                foreach (ManagementObject inf in mc.GetInstances())
                {
                    string pnPDeviceID = inf["PNPDeviceID"]?.ToString().ToUpper();
                    // The adapter is kept only when its uppercased PNPDeviceID contains "PCI"
                    // anywhere. When onlyEnabled is set, NetEnabled must be exactly boolean true,
                    // so a null or missing value also excludes the adapter.
                    if (string.IsNullOrEmpty(pnPDeviceID) || !pnPDeviceID.Contains("PCI") || (onlyEnabled && !Equals(inf["NetEnabled"], true)))
                    {
                        continue;
                    }

                    string mc1 = inf["Description"]?.ToString();
                    if (string.IsNullOrEmpty(mc1))
                    {
                        continue;
                    }

                    list.Add(mc1);
                    // Collection stops after 30 adapters; unlike the memory readers, duplicates
                    // are not removed.
                    if (list.Count >= 30)
                    {
                        break;
                    }
                }

                list.Sort();
            }
            catch (Exception)
            {
            }

            return list;
        }

        /// <summary>
        ///     获取网卡名称，只获取PCI设备里面的，排除USB虚拟网卡
        ///     如果你更换系统，发现网卡名称丢了，打开设备管理器，蒋硬件ID进行搜素，然后重装相应的驱动
        /// </summary>
        public string NetworkCaptionStr(bool onlyEnabled = true)
        {
            List<string> list = NetworkCaption(onlyEnabled);
            return FormatEmpty(list, "无法获取网卡信息[Description]，请启用网卡或换台电脑重新生成！");
        }

        /// <summary>
        ///     获取本机MAC地址,不包括USB网卡:比如:["5EEA0AD82656","08621D24AB3B"]
        /// </summary>
        public List<string> Mac(bool onlyEnabled = true)
        {
            List<string> list = new List<string>();
            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapter");

                foreach (ManagementObject inf in mc.GetInstances())
                {
                    string fullDeviceID = inf["PNPDeviceID"]?.ToString().ToUpper();
                    if (string.IsNullOrEmpty(fullDeviceID) || !fullDeviceID.Contains("PCI") || (onlyEnabled && !Equals(inf["NetEnabled"], true)))
                    {
                        continue;
                    }

                    // Uppercased with colons removed, so "5e:ea:0a:d8:26:56" becomes
                    // "5EEA0AD82656". This matches the PhysicalAddress.ToString form that IP
                    // compares against.
                    string mc1 = inf["MACAddress"]?.ToString().ToUpper().Replace(":", "");
                    if (string.IsNullOrEmpty(mc1))
                    {
                        continue;
                    }

                    list.Add(mc1);
                    if (list.Count >= 30)
                    {
                        break;
                    }
                }

                list.Sort();
            }
            catch (Exception)
            {
            }

            return list;
        }

        /// <summary>
        ///     获取本机MAC地址,不包括USB网卡:比如:5EEA0AD82656
        /// </summary>
        public string MacStr(bool onlyEnabled = true)
        {
            List<string> list = Mac(onlyEnabled);
            return FormatEmpty(list, "无法获取网卡信息[MacAddress]，请启用网卡或换台电脑重新生成！");
        }

        /// <summary>
        ///     获取本地IP地址:比如:["192.168.0.105"]
        /// </summary>
        public List<string> IP()
        {
            int num_ip = 0;
            List<string> IPList = new List<string>();
            try
            {
                // Mac() is called with its default onlyEnabled = true, so only enabled PCI
                // adapters can contribute addresses.
                List<string> macList = Mac();

                foreach (NetworkInterface inf in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only Ethernet and Wi-Fi interfaces are checked, and each must have a MAC in
                    // macList; only their IPv4 unicast addresses are collected.
                    if (inf.NetworkInterfaceType == NetworkInterfaceType.Ethernet || inf.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        PhysicalAddress mac = inf.GetPhysicalAddress();
                        if (!macList.Contains(mac.ToString()))
                        {
                            continue;
                        }

                        foreach (UnicastIPAddressInformation info in inf.GetIPProperties().UnicastAddresses)
                        {
                            if (info.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                IPList.Add(info.Address.ToString());
                            }
                        }
                    }
                }

                // The DNS fallback runs only when no adapter address was found. The counter stops
                // it after 10 host addresses have been examined, and duplicates are skipped only
                // in this branch.
                if (IPList.Count <= 0)
                {
                    foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
                    {
                        if (++num_ip > 10)
                        {
                            break;
                        }

                        if (ip.AddressFamily == AddressFamily.InterNetwork && !IPList.Contains(ip.ToString()))
                        {
                            IPList.Add(ip.ToString());
                        }
                    }
                }

                IPList.Sort();
            }
            catch (Exception)
            {
            }

            return IPList;
        }

        /// <summary>
        ///     获取本地IP地址:比如:192.168.0.105
        /// </summary>
        public string IPStr()
        {
            List<string> list = IP();
            return FormatEmpty(list, "无法获取网卡信息[IPAddress]，请启用网卡或换台电脑重新生成！");
        }

        /// <summary>
        ///     获取操作系统名称
        ///     比如：Microsoft Windows 10 Pro
        /// </summary>
        public string WindowsCaption()
        {
            string os = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    os = item.Properties["Caption"].Value.ToString();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(os, "无法获取操作系统信息[Caption]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取操作系统版本号
        /// </summary>
        public string WindowsBuildNumber()
        {
            string os = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    os = item.Properties["BuildNumber"].Value.ToString();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(os, "无法获取操作系统信息[BuildNumber]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取操作系统序列号
        /// </summary>
        public string WindowsSerial()
        {
            string os = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    os = item.Properties["SerialNumber"].Value.ToString();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return FormatEmpty(os, "无法获取操作系统信息[SerialNumber]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取计算机名称
        ///     比如：HOME-PC
        /// </summary>
        public string ComputerName()
        {
            string pc = "";
            try
            {
                // The ComputerName environment variable is used first; when it is unset or empty,
                // the name comes from Dns.GetHostName.
                string name = Environment.GetEnvironmentVariable("ComputerName");
                if (string.IsNullOrEmpty(name))
                {
                    name = Dns.GetHostName();
                }

                pc = name;
            }
            catch (Exception)
            {
            }

            return FormatEmpty(pc, "无法获取电脑信息[ComputerName]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     返回一个硬盘磁盘名称
        ///     比如：ST2000DM008-2UB102
        /// </summary>
        public string DiskNameStr()
        {
            // FormatEmpty joins up to three non-blank models with "、", so one string may name
            // several drives.
            List<string> l1 = ReadDiskNameWithWmic();
            return FormatEmpty(l1, "无法获取硬盘信息[DiskName]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     返回一个硬盘磁盘序列号
        ///     比如：ZDH66124
        /// </summary>
        public string DiskIDStr()
        {
            List<string> l1 = ReadDiskIDWithWmic();
            return FormatEmpty(l1, "无法获取硬盘信息[SerialNumber]，请换台电脑重新生成！");
        }

        /// <summary>
        ///     获取本机的硬盘序列号,在WinXP和Win2003上不能获取,在Win7上,当插入新USB设备后,未格式化前,也不能获取
        ///     比如："ZDH66124 VBIZVEWF 2017092501180100103 16C315618A"
        /// </summary>
        private List<string> ReadDiskIDWithWmic()
        {
            string disk = "";
            List<string> list = new List<string>();
            try
            {
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    // The per-drive try lets a drive with a null serial be skipped without losing
                    // the ones already read.
                    try
                    {
                        disk = item.Properties["SerialNumber"].Value.ToString().Trim();
                        if (!list.Contains(disk))
                        {
                            list.Add(disk);
                        }
                    }
                    catch
                    {
                    }
                }

                // Win32_PhysicalMedia is queried only when Win32_DiskDrive gave no serial at all.
                if (list.Count == 0)
                {
                    ManagementObjectSearcher driveID =
                        new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                    foreach (ManagementObject item in driveID.Get())
                    {
                        try
                        {
                            disk = item["SerialNumber"].ToString().Trim();
                            if (!list.Contains(disk))
                            {
                                list.Add(disk);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                list.Sort();
            }
            catch (Exception)
            {
            }

            return list;
        }

        /// <summary>
        ///     获取本机的硬盘名称，在WinXP和Win2003上不能获取,在Win7上,当插入新USB设备后,未格式化前,也不能获取
        ///     比如："ST2000DM008-2UB102 ADATA 2560GB Copy Man Un"
        /// </summary>
        private List<string> ReadDiskNameWithWmic()
        {
            string model = "";
            List<string> list = new List<string>();
            try
            {
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                foreach (ManagementObject item in mc.GetInstances())
                {
                    // There is no per-drive try here: a null Model jumps to the outer catch, which
                    // keeps the names read so far and skips the Sort below.
                    model = item.Properties["Model"].Value.ToString().Trim();
                    if (!list.Contains(model))
                    {
                        list.Add(model);
                    }
                }

                if (list.Count == 0)
                {
                    ManagementObjectSearcher driveID =
                        new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                    foreach (ManagementObject item in driveID.Get())
                    {
                        model = item["Model"].ToString().Trim();
                        if (!list.Contains(model))
                        {
                            list.Add(model);
                        }
                    }
                }

                list.Sort();
            }
            catch (Exception)
            {
            }

            return list;
        }

        private List<gdisk> ReadDisksBySmart()
        {
            List<gdisk> disksArr = new List<gdisk>();
            try
            {
                // Runs smartctl with --scan -j; the JSON output is expected to deserialize into
                // scanresult. A null result or a null device list returns an empty list.
                var result = JsonUtil.DeserializeObject<scanresult>(ExecCommandWithTask(Path.Combine(SlnService.AppRoot, "Lib", "smartctl.exe") + "  --scan -j", 10));
                if (result == null || result.devices == null)
                {
                    return disksArr;
                }

                foreach (var t1 in result.devices)
                {
                    // Each device name is pasted into a command line, so an empty name, or one
                    // containing quotes, shell operators, % or line breaks, is skipped rather than
                    // run.
                    if (string.IsNullOrEmpty(t1?.name) ||
                        t1.name.IndexOfAny(new[] { '"', '&', '|', '<', '>', '^', '%', '\r', '\n' }) >= 0)
                    {
                        continue;
                    }

                    string cmd = Path.Combine(SlnService.AppRoot, "Lib", "smartctl.exe") + "  -i " + t1.name + " -j";
                    var disk = JsonUtil.DeserializeObject<gdisk>(ExecCommandWithTask(cmd, 10));
                    // A disk is kept only when both model and serial are non-blank and no earlier
                    // entry has the same serial, so one drive found through several scan entries
                    // is listed once.
                    if (!string.IsNullOrWhiteSpace(disk?.model_name) && !string.IsNullOrWhiteSpace(disk.serial_number) &&
                        !disksArr.Any(p => p.serial_number == disk.serial_number))
                    {
                        disksArr.Add(disk);
                    }
                }
            }
            catch (Exception)
            {
            }

            return disksArr;
        }

        /// <summary>
        ///     把字符串、字符串列表为空的地方全部替换为EmptyString的值
        /// </summary>
        private string FormatEmpty(string value, string msg)
        {
            // A value counts as empty when nothing but "、" and whitespace remains. For example, "
            // 、 " goes to the fallback, while " abc " returns "abc".
            if (!string.IsNullOrEmpty(value?.Replace("、", "")?.Trim()))
            {
                return value.Trim();
            }

            switch (FormatUnknownSort)
            {
                case HardwareUnknownEnum.EmptyString:
                    return "";
                case HardwareUnknownEnum.MessageString:
                    return "无法获取";
                case HardwareUnknownEnum.Exception:
                    // msg comes from the calling reader, so the exception names which hardware
                    // value could not be read. The default branch covers enum values outside the
                    // three handled ones.
                    throw new Exception(msg);
                default:
                    throw new Exception($"不支持的FormatUnknownSort类型[{FormatUnknownSort}]");
            }
        }

        /// <summary>
        ///     把字符串、字符串列表为空的地方全部替换为EmptyString的值
        /// </summary>
        private string FormatEmpty(List<string> list, string msg)
        {
            if (list != null && list.Count > 0)
            {
                // Blank entries are ignored in both the count and the join. For example, ["", "A",
                // "B", "C", "D"] gives "A、B、C"; the entries joined are not trimmed.
                int num = list.Count(p => !string.IsNullOrEmpty(p?.Trim()));
                if (num > 0)
                {
                    return string.Join("、", list.Where(p => !string.IsNullOrEmpty(p?.Trim())).Take(3));
                }
            }

            switch (FormatUnknownSort)
            {
                case HardwareUnknownEnum.EmptyString:
                    return "";
                case HardwareUnknownEnum.MessageString:
                    return "无法获取";
                case HardwareUnknownEnum.Exception:
                    throw new Exception(msg);
                default:
                    throw new Exception($"不支持的FormatUnknownSort类型[{FormatUnknownSort}]");
            }
        }
    }

    /// <summary>
    /// Holds the two fields read from smartctl -i -j output. The property names are spelled like
    /// the JSON keys they are filled from.
    /// </summary>
    public class gdisk
    {
        public string model_name { get; set; }
        public string serial_number { get; set; }
    }
    /// <summary>
    /// One entry of the smartctl --scan list; ReadDisksBySmart uses only name, which it passes to
    /// -i.
    /// </summary>
    public class device
    {
        public string name { get; set; }

        public string info_name { get; set; }
        public string type { get; set; }
        public string protocol { get; set; }
    }
    public class scanresult
    {

        /// <summary>
        /// May deserialize as null; ReadDisksBySmart checks for that before looping.
        /// </summary>
        public List<device> devices { get; set; }
    }
}
