// Stand-in build: compiles the stand-in contracts (contracts/*.sol) with solc and writes their
// ABIs and creation bytecode, plus the hand-written older ABIs (older-abis.json), into
// Ethereum/src/Properties/Resources.resx. It checks that every topic constant of
// SmartContracts.cs is the hash of an event in these ABIs, and prints the hashes that
// Framework.Constants.validSmartContractsSha3 must list (EthLib.smartContractHash: Keccak of the
// text of eth_getCode, "0x" and lower-case hex).
// Usage: node build.js
const fs = require('fs');
const path = require('path');
const solc = require('solc');
const { keccak256 } = require('js-sha3');

const root = path.resolve(__dirname, '../..');
const sources = {};
for (const name of ['Tracker', 'Oracle', 'House'])
    sources[name + '.sol'] = { content: fs.readFileSync(path.join(__dirname, 'contracts', name + '.sol'), 'utf8') };
const output = JSON.parse(solc.compile(JSON.stringify({
    language: 'Solidity',
    sources,
    settings: {
        evmVersion: 'shanghai', // ganache 7.9.2's default hardfork
        optimizer: { enabled: true, runs: 200 },
        metadata: { appendCBOR: false }, // runtime code (and its hash) depends on the code only
        outputSelection: { '*': { '*': ['abi', 'evm.bytecode.object', 'evm.deployedBytecode.object', 'evm.deployedBytecode.immutableReferences'] } }
    }
})));
const errors = (output.errors || []).filter(e => e.severity === 'error');
if (errors.length) { errors.forEach(e => console.error(e.formattedMessage)); process.exit(1); }

const contract = name => output.contracts[name + '.sol'][name];
const older = JSON.parse(fs.readFileSync(path.join(__dirname, 'older-abis.json'), 'utf8'));
const entries = {
    TrackerABI: JSON.stringify(contract('Tracker').abi),
    TrackerByteCode: contract('Tracker').evm.bytecode.object,
    Oracle105ABI: JSON.stringify(contract('Oracle').abi),
    OracleBefore105ABI: JSON.stringify(older.OracleBefore105ABI),
    OracleByteCode: contract('Oracle').evm.bytecode.object,
    House105ABI: JSON.stringify(contract('House').abi),
    House104ABI: JSON.stringify(older.House104ABI),
    HouseBefore104ABI: JSON.stringify(older.HouseBefore104ABI),
    HouseByteCode: contract('House').evm.bytecode.object
};

// Every topic constant must be the hash of an event signature in one of the ABIs.
const signatures = {};
for (const key of Object.keys(entries).filter(k => k.endsWith('ABI')))
    for (const item of JSON.parse(entries[key]).filter(i => i.type === 'event')) {
        const sig = `${item.name}(${item.inputs.map(i => i.type).join(',')})`;
        const topic = '0x' + keccak256(sig);
        signatures[topic] = signatures[topic] ? `${signatures[topic]}, ${key}` : `${sig} in ${key}`;
    }
const smartContracts = fs.readFileSync(path.join(root, 'Ethereum/src/ContractParameters/SmartContracts.cs'), 'utf8');
let missing = 0;
for (const [, name, topic] of smartContracts.matchAll(/const string (\w+) = "(0x[0-9a-f]{64})"/g)) {
    console.log(`${signatures[topic] ? 'ok     ' : 'MISSING'} ${name}: ${signatures[topic] || topic}`);
    if (!signatures[topic]) missing++;
}
if (missing) { console.error(`${missing} topic constants have no event`); process.exit(1); }

const escape = s => s.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;');
const resx = `<?xml version="1.0" encoding="utf-8"?>
<!-- Written by stubs/chain/build.js from the stand-in contracts in stubs/chain; do not edit. -->
<root>
  <resheader name="resmimetype">
    <value>text/microsoft-resx</value>
  </resheader>
  <resheader name="version">
    <value>2.0</value>
  </resheader>
  <resheader name="reader">
    <value>System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value>
  </resheader>
  <resheader name="writer">
    <value>System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value>
  </resheader>
${Object.keys(entries).sort().map(k => `  <data name="${k}" xml:space="preserve">
    <value>${escape(entries[k])}</value>
  </data>`).join('\n')}
</root>
`;
const resxPath = path.join(root, 'Ethereum/src/Properties/Resources.resx');
fs.writeFileSync(resxPath, resx);
console.log(`wrote ${path.relative(root, resxPath)}`);

for (const name of ['Tracker', 'Oracle', 'House']) {
    const runtime = contract(name).evm.deployedBytecode;
    if (Object.keys(runtime.immutableReferences || {}).length) { console.error(`${name} uses immutables`); process.exit(1); }
    console.log(`${name} runtime ${runtime.object.length / 2} bytes, smartContractHash ${keccak256('0x' + runtime.object.toLowerCase())}`);
}
