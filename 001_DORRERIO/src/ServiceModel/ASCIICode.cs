namespace DORRERIO.ServiceModel
{
    /// <summary>
    /// ASCII control code characters.
    /// </summary>
    enum ASCIICode
    {
        /// <summary>
        /// Zero is used here to mean a timeout, not a character that was received.
        /// </summary>
        Timeout = 0,            // (NUL) Null character
        /// <summary>
        /// STX and ETX frame the data; ACK and NAK accept or reject a frame.
        /// </summary>
        StartOfText = 0x02,     // (STX) Start of Text
        EndOfText = 0x03,       // (ETX) End of Text
        EndOfTransmission = 0x04, // (EOT) End of Transmission
        Enquiry = 0x05,         // (ENQ) Enquiry
        Acknowledge = 0x06,     // (ACK) Acknowledgement
        DataLinkEscape = 0x10,  // (DLE) Data Link Escape
        NegativeAcknowledge = 0x15, // (NAK) Negative Acknowledgement
    }
}
