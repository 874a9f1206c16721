# Stand-in for the Modbus RTU slave devices on the serial line: units 1 and 2, served by Debian's
# python3-pymodbus on the serial device given as the first argument. Writes change the tables, and
# later reads return what was written.
import sys

from pymodbus.datastore import ModbusSequentialDataBlock, ModbusServerContext, ModbusSlaveContext
from pymodbus.server import StartSerialServer
from pymodbus.transaction import ModbusRtuFramer


def unit_tables(unit):
    """Coils, discrete inputs, holding and input registers, 100 each, whose values differ by unit
    and address."""
    return ModbusSlaveContext(
        co=ModbusSequentialDataBlock(0, [a % (unit + 1) == 0 for a in range(100)]),
        di=ModbusSequentialDataBlock(0, [a % (unit + 2) == 0 for a in range(100)]),
        hr=ModbusSequentialDataBlock(0, [unit * 100 + a for a in range(100)]),
        ir=ModbusSequentialDataBlock(0, [unit * 1000 + a for a in range(100)]),
        zero_mode=True)


context = ModbusServerContext(slaves={1: unit_tables(1), 2: unit_tables(2)}, single=False)
StartSerialServer(context=context, framer=ModbusRtuFramer, port=sys.argv[1], baudrate=9600)
