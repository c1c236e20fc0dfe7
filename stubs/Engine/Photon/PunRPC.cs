// Stands in for PUN's PunRPC attribute: marks the methods a PhotonView.RPC may call by name.
using System;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}
