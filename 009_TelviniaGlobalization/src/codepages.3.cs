namespace Telvinia.Globalization {
}
