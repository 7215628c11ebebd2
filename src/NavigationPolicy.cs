/*
 * Decides which addresses the embedded browser may load and which may be passed to the system;
 * both checks return false for text that isn't an absolute URI.
 */
using System;

namespace Obbera;

public static class NavigationPolicy
{
    public const string Home="https://portal.service-host.example/";
    public static bool Trusted(string value)=>
        Uri.TryCreate(value,UriKind.Absolute,out var uri)&&
        uri.Scheme=="https"&&
        uri.IdnHost.Equals("portal.service-host.example",StringComparison.OrdinalIgnoreCase)&&
        uri.Port==443&&
        uri.UserInfo.Length==0;
    public static bool External(string value)=>
        Uri.TryCreate(value,UriKind.Absolute,out var uri)&&
        (uri.Scheme=="https"||uri.Scheme=="http"||uri.Scheme=="mailto");
}
