namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// Contains the implementation of the contract of the remote service.
    /// </summary>
    [System.ServiceModel.ServiceContract( Namespace = "http://Sony.Utilities.VPM.SPMService", ConfigurationName = "IDeviceOperation" )]
    [System.CodeDom.Compiler.GeneratedCode( "System.ServiceModel", "3.0.0.0" )]
    public interface IDeviceOperation
    {
        [System.ServiceModel.OperationContract( Action = "http://Sony.Utilities.VPM.SPMService/IDeviceOperation/EnableDeviceClass", ReplyAction = "http://Sony.Utilities.VPM.SPMService/IDeviceOperation/EnableDeviceClassResponse" )]
        bool EnableDeviceClass( System.Guid guidClass, bool devEnable );

        [System.ServiceModel.OperationContract( Action = "http://Sony.Utilities.VPM.SPMService/IDeviceOperation/EnableDeviceClassGeneral", ReplyAction = "http://Sony.Utilities.VPM.SPMService/IDeviceOperation/EnableDeviceClassGeneralResponse" )]
        bool EnableDeviceClassGeneral( System.Guid guidClass, bool devEnable );

        [System.ServiceModel.OperationContract( Action = "http://Sony.Utilities.VPM.SPMService/IDeviceOperation/EnableDevice", ReplyAction = "http://Sony.Utilities.VPM.SPMService/IDeviceOperation/EnableDeviceResponse" )]
        bool EnableDevice( string deviceId, bool devEnable );

        [System.ServiceModel.OperationContract( Action = "http://Sony.Utilities.VPM.SPMService/IDeviceOperation/EnableDeviceGeneral", ReplyAction = "http://Sony.Utilities.VPM.SPMService/IDeviceOperation/EnableDeviceGeneralResponse" )]
        bool EnableDeviceGeneral( string deviceId, bool devEnable );

        [System.ServiceModel.OperationContract( Action = "http://Sony.Utilities.VPM.SPMService/IDeviceOperation/ScanDevList", ReplyAction = "http://Sony.Utilities.VPM.SPMService/IDeviceOperation/ScanDevListResponse" )]
        bool ScanDevList();
    }
}
