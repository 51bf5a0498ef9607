/*
 * Tells mouse pointer events apart from touch pointer events, using two values.
 */
using UnityEngine;

namespace Rewired.Integration.UnityUI {
    public enum PointerEventType {
        Mouse,
        Touch
    }
}
