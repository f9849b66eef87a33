/*
 * Static helpers that each make one call to a local WCF service through the IDeviceOperation
 * contract. Every call builds its own WSHttpBinding, ChannelFactory and channel, makes the single
 * call, and closes them, so no connection or state is kept between calls. Each returns the
 * service's bool. Exceptions from creating the channel or from the call are not caught here and go
 * to the caller. DeviceChangeWorkItem turns them into FAIL when they come from a device handler.
 */
using System;
using System.ServiceModel;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// Class to wrapper for WCF client
    /// </summary>
    internal class WCFClientWrapper
    {
        /// <summary>
        /// Private constructor, because all members are static.
        /// </summary>
        private WCFClientWrapper()
        {

        }

        /// <summary>
        /// Enables the device class.
        /// </summary>
        /// <param name="guidClass">The GUID class.</param>
        /// <param name="devEnable">if set to <c>true</c> [dev enable].</param>
        /// <returns></returns>
        public static bool EnableDeviceClass(ref Guid guidClass, bool devEnable)
        {
            // The initial false is never returned by itself: either the service result replaces it
            // or an exception leaves the method.
            bool bResult = false;
            
            // Initial variable;
            const string URL = "http://localhost:8001/Sony/VPM/service"; 
            // Only a label on the binding object; it does not load settings from a configuration
            // file here.
            const string BINDINGNAME="binding1";

            #region Create channel (WCF Client create and initialize)
            WSHttpBinding bind = new WSHttpBinding();//创建绑定并配置
            bind.Name = BINDINGNAME;
            bind.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            // Message security protects each SOAP message. Security, reliable session and
            // transaction flow must match the service's binding, or the call fails with an
            // exception.
            bind.Security.Mode = SecurityMode.Message;
            bind.ReliableSession.Enabled = false;
            bind.TransactionFlow = false;

            // SendTimeout keeps its default, so it still limits how long the call waits for the
            // reply.
            bind.ReceiveTimeout = TimeSpan.MaxValue;

            EndpointAddress endPt = new EndpointAddress(URL);
            // Disposing the factory closes it. The explicit Close below runs on the normal path,
            // and Dispose covers the path where the call throws.
            using (ChannelFactory<IDeviceOperation> channelFactory = new ChannelFactory<IDeviceOperation>(bind, endPt))
            {
                // The proxy opens its channel on the first operation call.
                IDeviceOperation wcfClient = channelFactory.CreateChannel();

                #region Call remote services
                // The proxy is cast to IDisposable so the using block closes the channel after the
                // one call, even if the call throws.
                using (wcfClient as IDisposable)
                {
                    // Exceptions are not caught here. For the device classes, DeviceChangeWorkItem
                    // turns them into a FAIL result.
                    bResult = wcfClient.EnableDeviceClass(guidClass, devEnable);
                }
                #endregion

                // Closes the factory before returning the result, so nothing stays open between
                // calls.
                channelFactory.Close();
            }
            #endregion

            return bResult;
        }

        /// <summary>
        /// Enables the device class.
        /// </summary>
        /// <param name="guidClass">The Class GUID.</param>
        /// <param name="devEnable">if set to <c>true</c> enable device; otherwise, disable the specify device.</param>
        /// <returns>enable/disable result.</returns>
        public static bool EnableDeviceClassGeneral(ref Guid guidClass, bool devEnable)
        {
            // Built the same way as EnableDeviceClass. Only the remote operation differs, and its
            // result is returned as is.
            bool bResult = false;
            
            // Initial variable;
            const string URL = "http://localhost:8001/Sony/VPM/service";
            const string BINDINGNAME = "binding1";

            #region Create channel (WCF Client create and initialize)
            //创建绑定并配置
            WSHttpBinding bind = new WSHttpBinding();
            bind.Name = BINDINGNAME;
            bind.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            bind.Security.Mode = SecurityMode.Message;
            bind.ReliableSession.Enabled = false;
            bind.TransactionFlow = false;
            bind.ReceiveTimeout = TimeSpan.MaxValue;

            //通过ChannelFactory创建实例打开客户端与服务端通讯
            //使用请求应答通讯，来调用远程服务上的服务契约
            EndpointAddress endPt = new EndpointAddress(URL);
            using (ChannelFactory<IDeviceOperation> channelFactory = new ChannelFactory<IDeviceOperation>(bind, endPt))
            {
                IDeviceOperation wcfClient = channelFactory.CreateChannel();

                #region Call remote services
                using (wcfClient as IDisposable)
                {
                    // The GUID is passed by value to the service. The ref parameter is never
                    // written, so the caller's GUID is unchanged.
                    bResult = wcfClient.EnableDeviceClassGeneral(guidClass, devEnable);
                }
                #endregion

                channelFactory.Close();
            }
            #endregion

            return bResult;
        }

        /// <summary>
        /// Enables the device.
        /// </summary>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="devEnable">if set to <c>true</c> [dev enable].</param>
        /// <returns></returns>
        public static bool EnableDevice(string deviceID, bool devEnable)
        {
            bool bResult = false;
            
            // Initial variable;
            const string URL = "http://localhost:8001/Sony/VPM/service";
            const string BINDINGNAME = "binding1";

            #region Create channel (WCF Client create and initialize)
            //创建绑定并配置
            WSHttpBinding bind = new WSHttpBinding();
            bind.Name = BINDINGNAME;
            bind.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            bind.Security.Mode = SecurityMode.Message;
            bind.ReliableSession.Enabled = false;
            bind.TransactionFlow = false;
            bind.ReceiveTimeout = TimeSpan.MaxValue;

            //通过ChannelFactory创建实例打开客户端与服务端通讯
            //使用请求应答通讯，来调用远程服务上的服务契约
            EndpointAddress endPt = new EndpointAddress(URL);
            using (ChannelFactory<IDeviceOperation> channelFactory = new ChannelFactory<IDeviceOperation>(bind, endPt))
            {
                IDeviceOperation wcfClient = channelFactory.CreateChannel();

                #region Call remote services
                using (wcfClient as IDisposable)
                {
                    // PCCardSlotDevice ignores this return value, so on that path a false here is
                    // not reported as a failure.
                    bResult = wcfClient.EnableDevice(deviceID, devEnable);
                }
                #endregion

                #region Close channel
                channelFactory.Close();
                #endregion
            }
            #endregion

            return bResult;
        }

        /// <summary>
        /// Enables the device general.
        /// </summary>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="devEnable">if set to <c>true</c> [dev enable].</param>
        /// <returns>command result</returns>
        public static bool EnableDeviceGeneral(string deviceID, bool devEnable)
        {
            // Same per-call channel setup. A false result or a thrown exception goes straight to
            // the caller.
            bool bResult = false;
            
            // Initial variable;
            const string URL = "http://localhost:8001/Sony/VPM/service";
            const string BINDINGNAME = "binding1";

            #region Create channel (WCF Client create and initialize)
            //创建绑定并配置
            WSHttpBinding bind = new WSHttpBinding();
            bind.Name = BINDINGNAME;
            bind.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            bind.Security.Mode = SecurityMode.Message;
            bind.ReliableSession.Enabled = false;
            bind.TransactionFlow = false;
            bind.ReceiveTimeout = TimeSpan.MaxValue;

            //通过ChannelFactory创建实例打开客户端与服务端通讯
            //使用请求应答通讯，来调用远程服务上的服务契约
            EndpointAddress endPt = new EndpointAddress(URL);
            using (ChannelFactory<IDeviceOperation> channelFactory = new ChannelFactory<IDeviceOperation>(bind, endPt))
            {
                IDeviceOperation wcfClient = channelFactory.CreateChannel();

                #region Call remote services
                using (wcfClient as IDisposable)
                {
                    // The general variant differs from EnableDevice only in the remote operation
                    // invoked.
                    bResult = wcfClient.EnableDeviceGeneral(deviceID, devEnable);
                }
                #endregion

                channelFactory.Close();
            }
            #endregion

            return bResult;
        }

        /// <summary>
        /// Scans the dev list.
        /// </summary>
        /// <returns></returns>
        public static bool ScanDevList()
        {
            // Same per-call setup. The returned bool is whatever the service's ScanDevList
            // reports.
            bool bResult = false;
            
            // Initial variable;
            const string URL = "http://localhost:8001/Sony/VPM/service";
            const string BINDINGNAME = "binding1";

            #region Create channel (WCF Client create and initialize)
            //创建绑定并配置
            WSHttpBinding bind = new WSHttpBinding();
            bind.Name = BINDINGNAME;
            bind.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            bind.Security.Mode = SecurityMode.Message;
            bind.ReliableSession.Enabled = false;
            bind.TransactionFlow = false;
            bind.ReceiveTimeout = TimeSpan.MaxValue;

            //通过ChannelFactory创建实例打开客户端与服务端通讯
            //使用请求应答通讯，来调用远程服务上的服务契约
            EndpointAddress endPt = new EndpointAddress(URL);
            using (ChannelFactory<IDeviceOperation> channelFactory = new ChannelFactory<IDeviceOperation>(bind, endPt))
            {
                IDeviceOperation wcfClient = channelFactory.CreateChannel();

                #region Call remote services
                using (wcfClient as IDisposable)
                {
                    // A call with no arguments. The service does any scanning, and this side only
                    // receives the bool.
                    bResult = wcfClient.ScanDevList();
                }
                #endregion

                channelFactory.Close();
            }
            #endregion

            return bResult;
        }
    }
}
