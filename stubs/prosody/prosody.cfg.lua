-- Prosody config of the project's own: the chat server the message centre (016) logs in to, for CI and tests only.
-- start.sh sets LANTAVO_XMPP_DATA (data folder, chosen per run) and LANTAVO_XMPP_PORT (client port).
-- Loopback only, plain-text client connections with SASL PLAIN, no TLS, no server-to-server.

run_as_root = true
data_path = ENV_LANTAVO_XMPP_DATA
pidfile = ENV_LANTAVO_XMPP_DATA .. "/prosody.pid"
log = { info = ENV_LANTAVO_XMPP_DATA .. "/prosody.log" }
certificates = ENV_LANTAVO_XMPP_DATA

interfaces = { "127.0.0.1" }
c2s_ports = { tonumber(ENV_LANTAVO_XMPP_PORT) }
s2s_ports = { }

modules_enabled = {
	"roster";
	"saslauth";
	"disco";
	"ping";
	"posix";
	"admin_shell";
}
modules_disabled = { "s2s" }

c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_plain"
storage = "internal"

VirtualHost "lantavo.test"
