/*
 * An IFailHandler that ignores every report it receives.
 */
using System;

namespace UEHandling {
    public class NoOpHandler : IFailHandler {
        public void Fail(string title, string message, string supportEmail, Exception e, Object customerEmail) {
        }
    }
}
