// Stand-in for the S3 server that the library talks to: starts a file-backed S3 server
// (@20minutes/s3rver) on 127.0.0.1 at a free port, with a fresh data folder, runs the given command
// with the address and keys in S3_HOST, S3_ACCESS_KEY and S3_SECRET_KEY, and stops with it.
// Use: node stubs/s3/start.js COMMAND [ARGS...]
const { spawn } = require('node:child_process')
const fs = require('node:fs')
const path = require('node:path')
const S3rver = require('@20minutes/s3rver')

const directory = path.join(__dirname, 'data')
fs.rmSync(directory, { recursive: true, force: true })
fs.mkdirSync(directory)

const server = new S3rver({ address: '127.0.0.1', port: 0, directory, silent: true, allowMismatchedSignatures: true })
server.run().then(({ address, port }) => {
  const env = { ...process.env, S3_HOST: `http://${address}:${port}`, S3_ACCESS_KEY: 'S3RVER', S3_SECRET_KEY: 'S3RVER' }
  const [command, ...args] = process.argv.slice(2)
  const child = spawn(command, args, { env, stdio: 'inherit' })
  child.on('error', (error) => { console.error(error.message); process.exit(1) })
  child.on('exit', (code, signal) => server.close().then(() => process.exit(signal ? 1 : code)))
})
