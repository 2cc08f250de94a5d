// Stand-in of the game's socket server: socket.io 2.5.1 (engine.io protocol 3, the one the client
// speaks) on 127.0.0.1 at the port given on the command line (0 picks a free one; the port is
// printed). It echoes every event to the sender and answers an event that asks for an ack with
// the event's data.
const http = require('http').createServer();
const io = require('socket.io')(http);

io.on('connection', (socket) => {
    socket.use((packet, next) => {
        const args = packet.slice();
        const ack = typeof args[args.length - 1] === 'function' ? args.pop() : null;
        socket.emit(...args);
        if (ack) {
            ack(...args.slice(1));
        }
        next();
    });
});

http.listen(parseInt(process.argv[2] || '0', 10), '127.0.0.1', () => {
    console.log('listening ' + http.address().port);
});
