using System;
using Sony.Utilities.SSL;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// Singleton Class for BravafenUtils.dll's CLR Wrapper
    /// </summary>
    internal class BravafenUtilsSingleton
    {
        /// <summary>
        /// Lock object for creating and releasing the instance; it is static so every thread locks
        /// the same object.
        /// </summary>
        private static object m_SyncObject = new object();

        private BravafenUtilsWrapper m_BravafenUtilsWrapper = new BravafenUtilsWrapper();
        /// <summary>
        /// Volatile so a thread that skips the lock on the first null check still sees a fully
        /// built instance.
        /// </summary>
        private static volatile BravafenUtilsSingleton m_Instance = null;

        private BravafenUtilsSingleton()
        {

        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static BravafenUtilsSingleton Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_SyncObject)
                    {
                        if (m_Instance == null)
                        {
                            BravafenUtilsSingleton localInst = new BravafenUtilsSingleton();

                            // The instance is published only when Initialize succeeds; on failure
                            // the field stays null and the next caller tries again, so callers
                            // must handle a null Instance.
                            if (localInst != null && localInst.Initialize())
                            {
                                m_Instance = localInst;
                            }
                        }
                    }
                }

                // Can be null when the wrapper failed to initialize.
                return m_Instance;
            }
        }

        /// <summary>
        /// Releases the instance.
        /// </summary>
        public static void ReleaseInstance()
        {
            // The first check avoids taking the lock when there is nothing to release; the second
            // check, under the lock, stops two callers from uninitializing the same instance.
            if (m_Instance != null)
            {
                lock (m_SyncObject)
                {
                    if (m_Instance != null)
                    {
                        // Uninitialize runs before the field is cleared, so a thread that reads
                        // the old reference during release may call into a wrapper that is being
                        // torn down.
                        m_Instance.Uninitialize();
                        m_Instance = null;
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the single object
        /// </summary>
        /// <returns>If initialize list successfully, a value of 'true' is returned, otherwise, a value of 'false' is returned.</returns>
        private bool Initialize()
        {
            bool fRet = false;

            if (m_BravafenUtilsWrapper != null)
            {
                fRet = m_BravafenUtilsWrapper.Initialize();
                // A failed Initialize is still followed by Uninitialize, so the wrapper must
                // accept Uninitialize after a partial start.
                if (!fRet)
                {
                    m_BravafenUtilsWrapper.Uninitialize();
                }
            }

            return fRet;
        }

        /// <summary>
        /// Releases the BravafenUtils.dll's Communication socket
        /// </summary>
        private void Uninitialize()
        {
            // Every forwarding method below checks the wrapper for null and returns its default
            // value (false, or drv_scnormal) instead of throwing.
            if (m_BravafenUtilsWrapper != null)
            {
                m_BravafenUtilsWrapper.Uninitialize();
            }
        }

        /// <summary>
        /// Detaches the utility from SSL's library
        /// </summary>
        public void SuDetach()
        {
            if (m_BravafenUtilsWrapper != null)
            {
                m_BravafenUtilsWrapper.SuDetach();
            }
        }

        /// <summary>
        /// Initiates the SSL's system
        /// </summary>
        /// <param name="dwInitType">Type to initialize a given system.</param>
        public void SuInitialize(SuInitializeEnum dwInitType)
        {
            if (m_BravafenUtilsWrapper != null)
            {
                m_BravafenUtilsWrapper.SuInitialize(dwInitType);
            }
        }

        /// <summary>
        /// Obtains the error code in the last response.
        /// </summary>
        /// <returns>The result of the last command transaction.</returns>
        public SuErrorCodeEnum SuGetLastErrorCode()
        {
            // When there is no wrapper this reports drv_scnormal, the same value as a real normal
            // result, so callers cannot tell the two apart.
            SuErrorCodeEnum SuErrCode = SuErrorCodeEnum.drv_scnormal;

            if (m_BravafenUtilsWrapper != null)
            {
                SuErrCode = m_BravafenUtilsWrapper.SuGetLastErrorCode();
            }

            return SuErrCode;
        }

        /// <summary>
        /// Gets the PlayStation model ID.
        /// </summary>
        /// <param name="renMachineID">Reference of Variable is to receive Machine ID Value.</param>
        /// <returns>If the PlayStation 3 model ID is obtained, a value of 'true' is returned, otherwise, a value of 'false' is returned.</returns>
        public bool SuGetMachineID(ref SonyMachineIDEnum renMachineID)
        {
            bool bResult = false;

            if (m_BravafenUtilsWrapper != null)
            {
                bResult = m_BravafenUtilsWrapper.SuGetMachineID(ref renMachineID);
            }

            return bResult;
        }

        /// <summary>
        ///  Obtains whether SUCallDriver supports a given function.
        /// </summary>
        /// <param name="rstSuCDType">Target function name.</param>
        /// <returns>If the given function is supported, a value of 'true' is returned, otherwise, a value of 'false' is returned.</returns>
        public bool SuIsSupportedFunction(ref SuCDType rstSuCDType)
        {
            bool bResult = false;

            if (m_BravafenUtilsWrapper != null)
            {
                bResult = m_BravafenUtilsWrapper.SuIsSupportedFunction(ref rstSuCDType);
            }

            return bResult;
        }

        /// <summary>
        /// Controls a given driver.
        /// </summary>
        /// <param name="rstSuCDType">Function to be controlled.</param>
        /// <param name="pdwParam">Optional buffer address.Refer to the reference manual.</param>
        /// <returns>If the given driver is successfully controlled, a value of 'true' is returned, otherwise, a value of 'false' is returned.</returns>
        public bool SuCallDriver(ref SuCDType rstSuCDType, ref uint pdwParam)
        {
            bool bResult = false;

            if (m_BravafenUtilsWrapper != null)
            {
                bResult = m_BravafenUtilsWrapper.SuCallDriver(ref rstSuCDType, ref pdwParam);
            }

            return bResult;
        }

        /// <summary>
        /// Controls a power saving object.
        /// </summary>
        /// <param name="enDev">A device's type. Currently, only driver_psdeviceaudioout devices are supported.</param>
        /// <param name="enCallType">Controlling type For driver_psdeviceaudioout, driver_pscalldevicepowercontrol and driver_pscallreleasepower are valid instructions.</param>
        /// <param name="rdwParam">If enCallType is driver_pscalldevicepowercontrol, this is a device state. Refer to the reference manual for parameter details related to each power saving object.</param>
        /// <returns>If the power saving object is controlled successfully, a value of 'true' is returned, otherwise, a value of 'false' is returned.</returns>
        public bool SuCallPowerSaving(SuPSDevTypeEnum enDev, SuPSCallTypeEnum enCallType, ref uint rdwParam)
        {
            bool bResult = false;

            if (m_BravafenUtilsWrapper != null)
            {
                bResult = m_BravafenUtilsWrapper.SuCallPowerSaving(enDev, enCallType, ref rdwParam);
            }

            return bResult;
        }

        /// <summary>
        /// Registers the window.
        /// </summary>
        /// <param name="hWnd">The handle of window.</param>
        /// <param name="dwMsgTypeFlags">The message mode. Flags can be attached.</param>
        /// <returns>If the window's registration is successful, a value of  'true' is returned otherwise, a value of  'false' is returned.</returns>
        public bool SuRegWnd(IntPtr hWnd, SuRegWndTypeEnum dwMsgTypeFlags)
        {
            bool bResult = false;

            if (m_BravafenUtilsWrapper != null)
            {
                bResult = m_BravafenUtilsWrapper.SuRegWnd(hWnd, dwMsgTypeFlags);
            }

            return bResult;
        }

        /// <summary>
        /// Unregister the given window.
        /// </summary>
        /// <param name="hWnd">The handle of window to be unregistered.</param>
        public void SuUnRegWnd(IntPtr hWnd)
        {
            if (m_BravafenUtilsWrapper != null)
            {
                m_BravafenUtilsWrapper.SuUnRegWnd(hWnd);
            }
        }

        /// <summary>
        /// Obtains and sets the video information.
        /// </summary>
        /// <param name="enCallType">The condition to be set or obtained for video is designated. driver_vdmdefault and others can be attached to a flag.</param>
        /// <param name="pBuffer">The buffer for obtaining and setting the video condition. SU_VD_APPINFO and other types are the same.</param>
        /// <param name="rdwBufferSize">The buffer size. Refer to the reference manual for the buffer size for each instruction.</param>
        /// <returns>If the video condition is obtained and set successfully, a value of 'true' is returned, otherwise, a value of 'false' is returned.</returns>
        public bool SuCallVideo(SuCallVideoTypeEnum enCallType, IntPtr pBuffer, ref uint rdwBufferSize)
        {
            bool bResult = false;

            if (m_BravafenUtilsWrapper != null)
            {
                bResult = m_BravafenUtilsWrapper.SuCallVideo(enCallType, pBuffer, ref rdwBufferSize);
            }

            return bResult;
        }

        /// <summary>
        /// Obtains a channel with which PlayStation 3 receives from a designated channel function.
        /// </summary>
        /// <param name="dwFunction">The function number not used now.</param>
        /// <param name="rdwChn">Receiving channel number</param>
        /// <returns>If PlayStation 3 acquires a designated channel successfully, a value of 'true' is returned, otherwise, a value of 'false' is returned.</returns>
        public bool SuGetSNCXFunctionChn(uint dwFunction, ref uint rdwChn)
        {
            bool bResult = false;

            if (m_BravafenUtilsWrapper != null)
            {
                bResult = m_BravafenUtilsWrapper.SuGetSNCXFunctionChn(dwFunction, ref rdwChn);
            }

            return bResult;
        }

        /// <summary>
        /// Notifies of starting of event waiting.
        /// </summary>
        /// <returns>If the notification succeeds, a value of 'true' is returned, otherwise, a value of 'false' is returned.</returns>
        public bool SuEnableSNCXEvents()
        {
            bool bResult = false;

            if (m_BravafenUtilsWrapper != null)
            {
                bResult = m_BravafenUtilsWrapper.SuEnableSNCXEvents();
            }

            return bResult;
        }


    }
}
