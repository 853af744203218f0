using System;

namespace Service.Data
{
    /// <summary>
    /// Utility class that contains information about the ECU a message was received from.
    /// </summary>
    public class ECU
    {
        private UInt32 _source;
        private MessageType _protocol;
        private ECUUpdateType _updateType;
        private string _make = String.Empty;
        private string _model = String.Empty;
        private string _serialNumber = String.Empty;
        private string _softwareVersion = String.Empty;
        private string _vin = String.Empty;
        private string _vehicleMake = String.Empty;

        /// <summary>
        /// Constuctor for ECU.
        /// </summary>
        /// <param name="source">Source address of this ECU.</param>
        /// <param name="protocol">Protocol used by this ECU.</param>
        /// <param name="updateType">Data that is prepared in this ECU.</param>
        public ECU(UInt32 source, MessageType protocol, ECUUpdateType updateType)
        {
            // Source, protocol and update type are fixed at construction. The string fields start
            // as String.Empty rather than null, so readers get an empty value for data that was
            // never filled in.
            _source = source;
            _protocol = protocol;
            _updateType = updateType;
        }

        /// <summary>
        /// Make of this ECU.
        /// </summary>
        public string Make
        {
            get
            {
                return _make;
            }
            set
            {
                _make = value;
            }
        }

        /// <summary>
        /// Model of this ECU.
        /// </summary>
        public string Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
            }
        }

        /// <summary>
        /// Serial Number of this ECU.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
            }
        }

        /// <summary>
        /// Software Revision of this ECU.
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                return _softwareVersion;
            }
            set
            {
                _softwareVersion = value;
            }
        }

        /// <summary>
        /// VIN of this ECU.
        /// </summary>
        public string VIN
        {
            get
            {
                return _vin;
            }
            set
            {
                _vin = value;
            }
        }

        /// <summary>
        /// Vehicle Make of this ECU.
        /// </summary>
        public string VehicleMake
        {
            get
            {
                return _vehicleMake;
            }
            set
            {
                _vehicleMake = value;
            }
        }

        /// <summary>
        /// Industry Group of this ECU.
        /// </summary>
        public Int16? IndustryGroup1939
        {
            // This is null until an address claim has supplied the value.
            get;
            set;
        }

        /// <summary>
        /// Source address of this ECU.
        /// </summary>
        public UInt32 Source
        {
            get
            {
                return _source;
            }
        }

        /// <summary>
        /// Protocol used by this ECU.
        /// </summary>
        public MessageType Protocol
        {
            get
            {
                return _protocol;
            }
        }

        /// <summary>
        /// Data that is prepared in this ECU.
        /// </summary>
        public ECUUpdateType UpdateType
        {
            get
            {
                return _updateType;
            }
        }
    }
}
