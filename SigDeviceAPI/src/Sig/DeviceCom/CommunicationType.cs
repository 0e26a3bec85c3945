/*
 * Three public connection kinds, with implicit values 0, 1 and 2 in declaration order.
 */
namespace Sig.DeviceCom;

public enum CommunicationType
{
  USB,
  TCPIP,
  CITRIX
}
