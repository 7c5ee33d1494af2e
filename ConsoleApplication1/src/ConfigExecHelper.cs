// The native plug-in function table that ConfigXmlHelper's caller hands in.
internal struct ConfigExecHelper
{
}
