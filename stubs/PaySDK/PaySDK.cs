// Stand-in for the Chinese pay SDKs that AiBeiBinding and YingYongBaoBinding import (namespaces com.yifu, com.utils,
// com.ms.win, com.ms.iface): the bindings call nothing in them (their Purchase does nothing), so nothing here can pay;
// each namespace holds one empty type so that the imports resolve.
namespace com.yifu { public static class YifuPay { } }

namespace com.utils { public static class PayUtils { } }

namespace com.ms.win { public static class PayWindow { } }

namespace com.ms.iface { public interface IPayCallback { } }
